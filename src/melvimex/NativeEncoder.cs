/*
 * end for two native writers: each frees its unmanaged buffer under a ScopedLock on the instance
 * and sets the pointer to null. Code taking the same lock sees either the live pointer or null,
 * and calling end again does nothing.
 */
using melvimex;

internal sealed unsafe partial class NativeEncoder {
    public void end() {
        ReleaseWriter();
    }

    void ReleaseWriter() {
        using (new ScopedLock(this)) {
            if (writer != null) {
                // The buffer is destroyed before its memory is freed, since DestroyBuffer still
                // reads that memory.
                NativeMethods.DestroyBuffer(writer);
                NativeMethods.Free((void*)writer);
                // Setting null under the lock turns a second release into a no-op.
                writer = null;
            }
        }
    }
} // NativeEncoder

internal sealed unsafe partial class AudioOutputEncoder {
    public void end() {
        ReleaseBuffer();
    }

    void ReleaseBuffer() {
        using (new ScopedLock(this)) {
            if (buffer != null) {
                NativeMethods.DestroyBuffer(buffer);
                NativeMethods.Free((void*)buffer);
                buffer = null;
            }
        }
    }
} // AudioOutputEncoder
