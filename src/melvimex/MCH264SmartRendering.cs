/*
 * Drives a native smart-rendering context. SmartRenderingFile owns the context for one output
 * path. Its render call gives each Segment the context's renderer in order, and renderAudio lends
 * the context's audio output to a callback. EncodeSegment and renderAudio wrap these native
 * handles in IEncoder objects that are disposed after their callback. Each encoder allocates a
 * growable native buffer in begin, copies frames or samples into it under a lock, and pushes them
 * to the native side, so begin must run before any write.
 */
using System;
using melvimex;

namespace melvimex {

public static partial class MCH264SmartRendering {

    /**** Helper interfaces and classes. ****/

    /// <summary>An error specific to the smart rendering operations.</summary>
    public class Error : NormalError {
        public Error(String message, Exception parent): base(message, parent) {}
        public Error(String message): base(message) {}
    }
    /* Error */

    public partial class SmartRenderSegment : Segment {
        /// <summary>The movie file path.</summary>
        public string MovieFile {
            get { return movieFile; }
            set { movieFile = value; }
        }
        string movieFile;
        public int StartFrame {
            get { return startFrame; }
            set { startFrame = value; }
        }
        int startFrame;
        public int EndFrame {
            get { return endFrame; }
            set { endFrame = value; }
        }
        int endFrame;

        /// <summary>A callback to indicate progress.</summary>
        public Action<double> OnProgress {
            get { return onProgress; }
            set { onProgress = value; }
        }
        Action<double> onProgress;

        /// <summary>A callback to check if this op is cancelled.</summary>
        public Func<bool> IsCancelled {
            get { return isCancelled; }
            set { isCancelled = value; }
        }
        Func<bool> isCancelled;
    }

    /* SmartRenderSegment */

    public class EncodeSegment : Segment {
        public Action<IEncoder> EncodeCallback {
            get { return encodeCallback; }
            set { encodeCallback = value; }
        }
        Action<IEncoder> encodeCallback;
        #region Segment メンバ
        /// <summary>
        /// Wraps this renderer in a NativeEncoder for the duration of the callback only;
        /// encodeCallback must be set, and it must call begin before writeVideo.
        /// </summary>
        public virtual unsafe void render(NativeRenderer *renderer) {
            Debug.DebugAssert(renderer != null);
            Debug.Print("[MCH264SR] EncodeSegment::render");
            var enc = new NativeEncoder(renderer);
            try {
                encodeCallback(enc);
            } finally { enc.Dispose(); }
        }

        #endregion
    }

    public unsafe class SmartRenderingFile : IDisposable {
        /// <summary>
        /// Owned native context; it is set to null by every cleanup path, so a second cleanup or
        /// Dispose does nothing.
        /// </summary>
        NativeSmartRenderContext* contents;

        // Private methods
        void render_internal_cleanup() {
            // Tears down the context through its base part and frees the memory, unlike
            // Dispose(true), which uses DestroySmartRenderContext.
            if (contents != null) {
                NativeMethods.DestroyContextBase((NativeContextBase*)contents);
                NativeMethods.Free(contents);
                contents = null;
            }
        }
        void render_internal_cleanup__finalizer() {
            if (contents != null) {
                NativeMethods.DestroyContextBase((NativeContextBase*)contents);
                NativeMethods.Free(contents);
                contents = null;
            }
        }

        // Public methods

        public SmartRenderingFile(string output_path) {
            contents = NativeMethods.CreateSmartRenderContext(output_path);
        }

        /// <summary>
        /// Renders the segments in order into the output. On a failure the context is cleaned up
        /// and the error is rethrown.
        /// </summary>
        public void render(System.Collections.Generic.IEnumerable<Segment> segments) {
            // If any segment throws, the context is destroyed before rethrowing, so contents is
            // null afterwards and a later Dispose finds nothing to release.
            try {
                foreach (Segment segment in segments) {
                    // The renderer is fetched from the context again for each segment.
                    segment.render(NativeMethods.GetRenderer(contents));
                }
            } catch {
                render_internal_cleanup();
                throw;
            }
        }

        /// <summary>
        /// The encoder wrapper is always disposed after the callback, even when it throws.
        /// </summary>
        public void renderAudio(Action<IEncoder> callback) {
            // The encoder wraps the context's audio output and lives only for this call.
            var enc = new AudioOutputEncoder(NativeMethods.GetAudioOutput(contents));
            try {
                callback(enc);
            } finally { enc.Dispose(); }
        }

        /// <summary>
        /// Returns the raw pointer without transferring ownership; it becomes invalid after Dispose
        /// or a failed render.
        /// </summary>
        internal unsafe NativeSmartRenderContext* GetHandle() {
            return contents;
        }

        #region IDisposable メンバ

        /// <summary>
        /// The disposing path destroys the full smart-render context, while the finalizer path uses
        /// only the base teardown.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                if (contents != null) {
                    NativeMethods.DestroySmartRenderContext(contents);
                    NativeMethods.Free(contents);
                    contents = null;
                }
            } else { // finalizer
                render_internal_cleanup__finalizer();
            }
        }

        #endregion

        #region IDisposable メンバ

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    } // SmartRenderingFile

    public interface Segment {
        unsafe void render(NativeRenderer* renderer);
    }

} // MCH264SmartRendering

} // melvimex

/* Access to the begin/end pointers of a native byte buffer. */
internal static unsafe class NativeBufferAccessor {
    /// <summary>
    /// Byte offsets within the native buffer object where the 32-bit begin and end values are read.
    /// </summary>
    const int BeginOffset = 12;
    const int EndOffset = 16;

    /// <summary>
    /// Returns null if allocation fails; if construction throws, the raw memory is freed and the
    /// exception rethrown.
    /// </summary>
    public static NativeBuffer* Create() {
        var memory = (NativeBuffer*)NativeMethods.Allocate(24u);
        try {
            return memory != null ? NativeMethods.ConstructBuffer(memory) : null;
        } catch {
            NativeMethods.Free(memory);
            throw;
        }
    }

    public static uint Size(NativeBuffer* buffer) {
        // Size is end minus begin, e.g. begin 0x1000 and end 0x1800 give 2048 bytes.
        return (uint)(*(int*)((byte*)buffer + EndOffset) - *(int*)((byte*)buffer + BeginOffset));
    }

    public static byte* Data(NativeBuffer* buffer) {
        // An empty buffer is reported through InvalidParameter before its begin pointer is read.
        if (0u >= Size(buffer)) {
            NativeMethods.InvalidParameter();
        }
        // The begin pointer is stored and read as a 32-bit int, so this layout holds only in a
        // 32-bit process.
        return (byte*)*(int*)((byte*)buffer + BeginOffset);
    }
}

internal sealed unsafe partial class NativeEncoder : IEncoder, IDisposable {
    NativeRenderer* contents;
    /// <summary>
    /// Stays null until begin creates it; writeVideo relies on it existing.
    /// </summary>
    NativeBuffer* writer;
    int width;
    int height;
    public NativeEncoder(NativeRenderer * contents_) {
        this.contents = contents_;
        writer = null;
    }
    public ColorFmt getInputVideoColorFormat() {
        return ColorFmt.YV12;
    }

    public unsafe void begin(string fileName, int src_width, int src_height, double src_fps, int src_num_channel, int src_frq) {
        // Width and height from begin, not the surface's own, are what writeVideo reports as the
        // frame size.
        width = src_width;
        height = src_height;
        using (new ScopedLock(this)) {
            // begin is expected once per encoder; a second call would replace the existing buffer.
            Debug.Assert(writer == null);
            writer = NativeBufferAccessor.Create();
        }
    }
    public unsafe void writeVideo(SystemMemorySurface surface, long sample_time) {

        // One full-size luma plane plus two quarter-size chroma planes, e.g. 640x480 needs
        // 640*480*3/2 = 460800 bytes.
        uint header_size = (uint)(surface.Width * surface.Height * 3 / 2); // Height * 3 / 2　で、YV12 のかたち。

        using (new ScopedLock(this)) {
            // reserve memory
            if (NativeBufferAccessor.Size(writer) < header_size) {
                NativeMethods.ResizeBuffer(writer, header_size, 0);
            }

            Debug.DebugAssert(NativeBufferAccessor.Size(writer) != 0);

            // write surface to native memory
            surface.copySurface(NativeBufferAccessor.Data(writer), (int)header_size);

            byte* dest_buffer = NativeBufferAccessor.Data(writer);
            int surface_width = surface.Width;
            int handle = *(int*)((byte*)contents + 12);

            // The surface width goes in as the stride, while the frame size comes from begin; any
            // nonzero result is turned into an Error.
            var result = NativeMethods.avcSRWrapperPutFrame(handle, -1, 1,
                        dest_buffer, surface_width,
                        (uint)width, (uint)height, 0x32315659u /* YV12 */, 0u, 0);
            if (result != 0) {
                throw new MCH264SmartRendering.Error("error @ avcSRWrapperPutFrame");
            }
        }
    }
    /// <summary>
    /// Audio is discarded but the whole request is reported as written.
    /// </summary>
    public int writeAudio(AudioPacket packet, int write_data_count, long time_stamp) {
        return write_data_count;
    }
    #region IDisposable メンバ

    /// <summary>
    /// ReleaseWriter is called whether or not disposing is set.
    /// </summary>
    private void Dispose(bool disposing) {
        ReleaseWriter();
    }

    #endregion

    #region IDisposable メンバ

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
} // NativeEncoder

internal sealed unsafe partial class AudioOutputEncoder : IEncoder, IDisposable {
    NativeAudioOutput* output;
    /// <summary>
    /// Null until begin; writeAudio needs it.
    /// </summary>
    NativeBuffer* buffer;
    public AudioOutputEncoder(NativeAudioOutput* output_) {
        this.output = output_;
        buffer = null;
    }
    /// <summary>
    /// Video is ignored by this encoder, so the reported format has no effect on its output.
    /// </summary>
    public ColorFmt getInputVideoColorFormat() {
        return ColorFmt.YV12;
    }

    public unsafe void begin(string fileName, int src_width, int src_height, double src_fps, int src_num_channel, int src_frq) {
        using (new ScopedLock(this)) {
            Debug.Assert(buffer == null);
            buffer = NativeBufferAccessor.Create();
        }
    }
    public void writeVideo(SystemMemorySurface surface, long sample_time) {
    }
    public unsafe int writeAudio(AudioPacket packet, int write_data_count, long time_stamp) {
        // Samples still unsent in the packet, counted across all interleaved channels.
        int remaining = packet.sampleCount * packet.numChannels - packet.soundedDataCount;
        // The return value is capped by what remains, e.g. 1024 samples × 2 channels with 1500
        // sent leaves 548, so a request of 1000 returns 548.
        int processed = Math.Min(write_data_count, remaining);
        // Two bytes per 16-bit sample; the buffer is sized for the full request even when fewer
        // samples remain.
        uint byte_count = (uint)(write_data_count << 1);
        using (new ScopedLock(this)) {
            if (NativeBufferAccessor.Size(buffer) < byte_count) {
                NativeMethods.ResizeBuffer(buffer, byte_count, 0);
            }
            Debug.DebugAssert(NativeBufferAccessor.Size(buffer) != 0);
            uint capacity = NativeBufferAccessor.Size(buffer);
            // soundData writes 16-bit samples into the buffer and returns how many it wrote; only
            // that count is sent.
            int sounded = packet.soundData((void*)NativeBufferAccessor.Data(buffer), (int)capacity, write_data_count, 16);
            if (sounded != 0) {
                // The handle is the first 32-bit value of the output object; a nonzero return
                // becomes an Error, and zero samples skips the call.
                if (NativeMethods.ddcOutAudioPutBytes(*(int*)output, NativeBufferAccessor.Data(buffer), (uint)(sounded << 1)) != 0) {
                    throw new MCH264SmartRendering.Error("error @ ddcOutAudioPutBytes");
                }
            }
        }
        // Returns the capped remaining count, not the number of samples actually sounded.
        return processed;
    }

    private void Dispose(bool disposing) {
        // ReleaseBuffer runs regardless of disposing.
        ReleaseBuffer();
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
} // AudioOutputEncoder

/* MCH264SmartRendering */
