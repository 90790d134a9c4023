/*
 * Capture types the engine refers to: status, device mode, output format and preview render format
 * enums, which have no members here, and callback signatures for analysis results, rendered video
 * and audio, resolution changes and rendering errors.
 */
namespace melvimex
{
    public enum CaptureSourceStatus { }

    public enum CaptureDeviceMode { }

    public enum CaptureOutputFormat { }

    public enum CapturePreviewVideoRenderFormat { }

    public delegate void CaptureSourceOnAnalyzed(bool isVideo, bool isAudio);

    public delegate void CaptureSourceOnRenderedVideoData();

    public delegate void CaptureSourceOnRenderedAudioData();

    public delegate void CaptureSourceOnResolutionChanged(int width, int height);

    public delegate void CaptureSourceOnRenderingError(System.Exception exception);
}
