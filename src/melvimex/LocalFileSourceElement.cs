/*
 * Keeps the assigned local file open for reading as long as the element refers to it, with other
 * opens allowed to read but not write. Setting fileUri closes any previous handle and opens the
 * new path, and releaseFileLock or disposal closes the current handle.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace melvimex
{
    public abstract class LocalFileSourceElement : FileSourceElement
    {
        protected FileStream file_lock = null;

        /// <summary>
        /// This private parameterless overload only closes the lock stream, and it is called from
        /// the Dispose(bool) override.
        /// </summary>
        private void Dispose()
        {
            FileStream lock_file = file_lock;
            if (null != lock_file)
            {
                lock_file.Dispose();
                file_lock = null;
            }
        }

        public override string fileUri
        {
            set
            {
                // The path is stored before the open is attempted, so it stays set even when the
                // file cannot be opened, and file_lock is then null.
                privateFileUri = value;

                FileStream lock_file = file_lock;
                if (null != lock_file)
                {
                    lock_file.Dispose();
                    file_lock = null;
                }

                try
                {
                    file_lock = new FileStream(privateFileUri, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (Exception e)
                {
                    // A failed open is only printed and does not reach the caller.
                    Debug.Print("could not lock file\n" + e);
                }
            }
        }

        public void releaseFileLock()
        {
            FileStream lock_file = file_lock;
            if (null != lock_file)
            {
                lock_file.Dispose();
                file_lock = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The finally makes sure base disposal still runs if closing the stream throws.
                try
                {
                    Dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // On the non-disposing path the stream is left untouched and only the base is
                // called.
                base.Dispose(false);
            }
        }
    }
}
