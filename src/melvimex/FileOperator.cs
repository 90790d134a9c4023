/*
 * Copies a file while raising progress events, and lets Cancel stop a copy through a flag that the
 * copy loop checks once per block.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace melvimex
{
    public class FileOperator
    {
        /// <summary>
        /// This is only reset in the constructor, so after Cancel every later Copy on this instance
        /// stops at its first block.
        /// </summary>
        private Boolean is_cancel;
        public event FileOperateProgress OnUpdateProgress;
        public FileOperator()
        {
            is_cancel = false;
        }
        public void Cancel()
        {
            is_cancel = true;
        }

        /// <summary>
        /// Copies in blocks, raising OnUpdateProgress with the fraction done after each. A
        /// cancelled copy is deleted; it and any I/O failure end in FileOperateException.
        /// </summary>
        public void Copy(string source, string destination)
        {
            bool cancelled = false;
            try
            {
                using (FileStream input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (FileStream output = new FileStream(destination, FileMode.Create, FileAccess.Write))
                {
                    // Blocks are 1 MiB, so a 3.5 MiB file takes four reads.
                    byte[] block = new byte[1024 * 1024];
                    long length = input.Length;
                    int read;
                    while ((read = input.Read(block, 0, block.Length)) > 0)
                    {
                        // The flag is checked after a read and before the write, so the block just
                        // read is dropped.
                        if (is_cancel)
                        {
                            cancelled = true;
                            break;
                        }
                        output.Write(block, 0, read);
                        FileOperateProgress handler = OnUpdateProgress;
                        // Progress is output bytes over source length, so 2 MiB of a 4 MiB file
                        // reports 0.5. An empty source never enters the loop, so no division by
                        // zero occurs.
                        if (handler != null) handler(this, (double)output.Length / length);
                    }
                }
            }
            catch (Exception e)
            {
                throw new FileOperateException("failed to copy " + source + " to " + destination, e);
            }
            // This runs after the using blocks have closed both streams, so the partial
            // destination can be deleted.
            if (cancelled)
            {
                File.Delete(destination);
                throw new FileOperateException("copy cancelled: " + source);
            }
        }
    }
}
