/*
 * Holds a frame's size and a pixel byte array, stored by reference rather than copied, and copies
 * those bytes to unmanaged memory on request.
 */
using System;
using System.Runtime.InteropServices;

namespace melvimex
{
    /// <summary>A frame's pixels in system memory.</summary>
    public class SystemMemorySurface
    {
        private readonly byte[] pixels;

        public SystemMemorySurface(int width, int height, byte[] pixels)
        {
            Width = width;
            Height = height;
            this.pixels = pixels;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public unsafe void copySurface(byte* dest, int size)
        {
            // Copies the smaller of size and the array length, so dest must hold at least size
            // bytes. Example: a 1000-byte array with size 4096 copies 1000; size 500 copies 500.
            Marshal.Copy(pixels, 0, (IntPtr)dest, Math.Min(size, pixels.Length));
        }
    }
}
