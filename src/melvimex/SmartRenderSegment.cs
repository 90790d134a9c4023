namespace melvimex {

public static partial class MCH264SmartRendering {

    public partial class SmartRenderSegment {
        /// <summary>
        /// Copies frames StartFrame to EndFrame of MovieFile into the output without re-encoding
        /// them.
        /// </summary>
        public unsafe void render(NativeRenderer* renderer) {
            Debug.DebugAssert(renderer != null);
            Debug.Print("[MCH264SR] SmartRenderSegment::render");
            int handle = *(int*)((byte*)renderer + 12);
            int result = NativeMethods.avcSRWrapperCopyFrames(handle, movieFile, startFrame, endFrame, onProgress, isCancelled);
            if (result != 0) {
                throw new Error("error @ avcSRWrapperCopyFrames");
            }
        }
    }

} // MCH264SmartRendering

} // melvimex
