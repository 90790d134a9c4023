// Stand-in for the native C runtime and the H.264 smart-render and audio-out libraries. No H.264 is
// written: each frame goes into the output file as a header (width, height, fourcc, byte count)
// and its bytes, and audio bytes go to "<output>.pcm".
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>24 bytes; its 32-bit begin and end data pointers sit at offsets 12 and 16.</summary>
public struct NativeBuffer { }
/// <summary>Its int handle sits at offset 12.</summary>
public struct NativeRenderer { }
/// <summary>Its int handle sits at offset 0.</summary>
public struct NativeAudioOutput { }
/// <summary>A renderer followed by an audio output.</summary>
public struct NativeSmartRenderContext { }
public struct NativeContextBase { }

internal static unsafe class NativeMethods
{
    const int AudioOutputOffset = 16;
    static readonly Dictionary<int, string> outputs = new Dictionary<int, string>();
    static int lastHandle;
    static uint executionState;

    public static void* Allocate(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)size);
    }

    public static void Free(void* memory)
    {
        Marshal.FreeHGlobal((IntPtr)memory);
    }

    public static void InvalidParameter()
    {
        throw new ArgumentException("invalid parameter");
    }

    public static uint SetThreadExecutionState(uint flags)
    {
        uint previous = executionState;
        executionState = flags;
        return previous;
    }

    #region buffer

    [DllImport("libc")]
    static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

    [DllImport("libc")]
    static extern int munmap(IntPtr address, UIntPtr length);

    static long nextHint = 0x10000000;

    /// <summary>
    /// Maps the data below 2 GB, because the buffer keeps its pointers in 32 bits: the address is
    /// only a hint to the kernel, so another one is tried until the mapping lands low enough.
    /// </summary>
    static byte* MapLow(uint size)
    {
        lock (outputs)
        {
            for (int attempt = 0; attempt < 64; attempt++)
            {
                IntPtr hint = (IntPtr)nextHint;
                nextHint = nextHint + ((size + 0xFFFFL) & ~0xFFFFL) + 0x10000;
                if (nextHint >= 0x7FFF0000) nextHint = 0x10000000;
                IntPtr p = mmap(hint, (UIntPtr)size, 3 /* read, write */, 0x22 /* private, anonymous */, -1, IntPtr.Zero);
                if (p == (IntPtr)(-1)) throw new OutOfMemoryException("mmap failed");
                if ((long)p + size <= int.MaxValue) return (byte*)p;
                munmap(p, (UIntPtr)size);
            }
        }
        throw new OutOfMemoryException("no memory below 2 GB");
    }

    static int* Begin(NativeBuffer* buffer) { return (int*)((byte*)buffer + 12); }
    static int* End(NativeBuffer* buffer) { return (int*)((byte*)buffer + 16); }

    public static NativeBuffer* ConstructBuffer(NativeBuffer* memory)
    {
        for (int i = 0; i < 24; i++) ((byte*)memory)[i] = 0;
        return memory;
    }

    public static void ResizeBuffer(NativeBuffer* buffer, uint size, byte fill)
    {
        uint old_size = (uint)(*End(buffer) - *Begin(buffer));
        byte* data = size > 0 ? MapLow(size) : null;
        for (uint i = 0; i < size; i++) data[i] = i < old_size ? ((byte*)*Begin(buffer))[i] : fill;
        DestroyBuffer(buffer);
        *Begin(buffer) = (int)data;
        *End(buffer) = (int)(data + size);
    }

    public static void DestroyBuffer(NativeBuffer* buffer)
    {
        uint size = (uint)(*End(buffer) - *Begin(buffer));
        if (size > 0) munmap((IntPtr)(*Begin(buffer)), (UIntPtr)size);
        *Begin(buffer) = 0;
        *End(buffer) = 0;
    }

    #endregion

    #region smart render context

    public static NativeSmartRenderContext* CreateSmartRenderContext(string output_path)
    {
        File.Create(output_path).Dispose();
        File.Delete(output_path + ".pcm");
        int handle;
        lock (outputs)
        {
            handle = ++lastHandle;
            outputs[handle] = output_path;
        }
        byte* context = (byte*)Allocate(AudioOutputOffset + 4);
        *(int*)(context + 12) = handle;
        *(int*)(context + AudioOutputOffset) = handle;
        return (NativeSmartRenderContext*)context;
    }

    public static NativeRenderer* GetRenderer(NativeSmartRenderContext* context)
    {
        return (NativeRenderer*)context;
    }

    public static NativeAudioOutput* GetAudioOutput(NativeSmartRenderContext* context)
    {
        return (NativeAudioOutput*)((byte*)context + AudioOutputOffset);
    }

    public static void DestroySmartRenderContext(NativeSmartRenderContext* context)
    {
        DestroyContextBase((NativeContextBase*)context);
    }

    public static void DestroyContextBase(NativeContextBase* context)
    {
        lock (outputs) outputs.Remove(*(int*)((byte*)context + 12));
    }

    static string OutputPath(int handle)
    {
        lock (outputs)
        {
            string path;
            return outputs.TryGetValue(handle, out path) ? path : null;
        }
    }

    #endregion

    #region codec

    public static int avcSRWrapperPutFrame(int handle, int arg1, int arg2, byte* data, int stride,
        uint width, uint height, uint fourcc, uint arg3, int arg4)
    {
        string path = OutputPath(handle);
        if (path == null) return -1;
        var bytes = new byte[stride * height * 3 / 2];
        Marshal.Copy((IntPtr)data, bytes, 0, bytes.Length);
        using (var writer = new BinaryWriter(new FileStream(path, FileMode.Append)))
        {
            WriteFrame(writer, (int)width, (int)height, fourcc, bytes);
        }
        return 0;
    }

    static void WriteFrame(BinaryWriter writer, int width, int height, uint fourcc, byte[] bytes)
    {
        writer.Write(width);
        writer.Write(height);
        writer.Write(fourcc);
        writer.Write(bytes.Length);
        writer.Write(bytes);
    }

    /// <summary>
    /// Appends frames start_frame to end_frame of a file of the same form to the output, calling
    /// on_progress after each and stopping when is_cancelled says so. A file not of that form
    /// gives -3.
    /// </summary>
    public static int avcSRWrapperCopyFrames(int handle, string source, int start_frame, int end_frame,
        Action<double> on_progress, Func<bool> is_cancelled)
    {
        string path = OutputPath(handle);
        if (path == null || !File.Exists(source) || start_frame < 0 || end_frame < start_frame) return -1;

        using (var reader = new BinaryReader(File.OpenRead(source)))
        using (var writer = new BinaryWriter(new FileStream(path, FileMode.Append)))
        {
            for (int index = 0; index <= end_frame; index++)
            {
                if (reader.BaseStream.Position >= reader.BaseStream.Length) return -2;
                if (reader.BaseStream.Length - reader.BaseStream.Position < 16) return -3;
                int width = reader.ReadInt32(), height = reader.ReadInt32();
                uint fourcc = reader.ReadUInt32();
                int count = reader.ReadInt32();
                if (count < 0 || count > reader.BaseStream.Length - reader.BaseStream.Position) return -3;
                byte[] bytes = reader.ReadBytes(count);
                if (index < start_frame) continue;
                if (is_cancelled != null && is_cancelled()) break;
                WriteFrame(writer, width, height, fourcc, bytes);
                if (on_progress != null) on_progress((double)(index - start_frame + 1) / (end_frame - start_frame + 1));
            }
        }
        return 0;
    }

    public static int ddcOutAudioPutBytes(int handle, byte* data, uint count)
    {
        string path = OutputPath(handle);
        if (path == null) return -1;
        var bytes = new byte[count];
        Marshal.Copy((IntPtr)data, bytes, 0, (int)count);
        using (var file = new FileStream(path + ".pcm", FileMode.Append))
        {
            file.Write(bytes, 0, bytes.Length);
        }
        return 0;
    }

    #endregion
}
