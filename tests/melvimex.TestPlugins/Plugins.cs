/*
 * Test plug-ins that stand in for real sources and effects. Each is labelled with PluginInfo so
 * the engine can find it by extension or code, reports a fixed size and frame rate, creates no
 * resources and is always ready to draw. The two movie plug-ins and the locked source all claim
 * mp4, with different Priority and IntegratedCodecPriority values, and only the locked source also
 * claims jpg. The sparkle effect and the captor keep what the engine hands them, or what it calls
 * on them, in public fields so a test can check it afterwards.
 */
using System;
using System.Collections.Generic;
using melvimex;

namespace melvimex.TestPlugins
{
    /// <summary>
    /// Base for the movie plug-ins: a fixed 640×480 at 30 frames per second with every resource
    /// hook empty. isResourceReady and isReadyToDraw always answer true, so drawing never waits on
    /// loading.
    /// </summary>
    public abstract class MovieSource : FileSourceElement, IForceIntegratedCodecState
    {
        public bool? UseIntegratedCodec { get; set; }
        public override PluginResource CreatePluginResource() => null;
        public override void SetPluginResource(PluginResource res) { }
        public override void ControlInstanceResource(DrawSchedule schd, AudioSetting setting) { }
        public override void ClearInstanceResource() { }
        public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting) { }
        public override void OnClearInstanceResource() { }
        public override bool isResourceReady(DrawSchedule schd) => true;
        public override bool isReadyToDraw(DrawSchedule schd) => true;
        /// <summary>
        /// MemberwiseClone copies fields shallowly, so a copy shares every referenced object with
        /// the original.
        /// </summary>
        public override object deepCopy() => MemberwiseClone();
        /// <summary>
        /// Writes one Movie node holding only fileUri; nothing else of the element is saved.
        /// </summary>
        public override void save(ProjectWriter writer)
        {
            writer.beginNode("Movie");
            writer.writeAttribute("Uri", fileUri);
            writer.endNode();
        }
        public override int Width => 640;
        public override int Height => 480;
        public override double FrameRate => 30;
    }

    /// <summary>
    /// A ranks above B on Priority (10 against 5) but below it on IntegratedCodecPriority (1
    /// against 20). It also lists MOV in capitals, unlike the other plug-ins.
    /// </summary>
    [PluginInfo("test", "movie A", 1, 0, 0, ExtList = new[] { "mp4", "MOV" }, Priority = 10, IntegratedCodecPriority = 1)]
    public class MovieSourceA : MovieSource { }

    [PluginInfo("test", "movie B", 1, 0, 0, ExtList = new[] { "mp4" }, Priority = 5, IntegratedCodecPriority = 20)]
    public class MovieSourceB : MovieSource { }

    /// <summary>Carries no PluginInfo, so the engine skips it.</summary>
    public class UnlabelledSource : MovieSource { }

    /// <summary>
    /// Has the lowest Priority here and is the only plug-in listing jpg. EffectTests builds a.jpg
    /// and gets this source's 320×240 size.
    /// </summary>
    [PluginInfo("test", "locked", 1, 0, 0, ExtList = new[] { "mp4", "jpg" }, Priority = 1)]
    public class LockedSource : LocalFileSourceElement
    {
        // True while the base class's file_lock is set.
        public bool IsLocked => file_lock != null;
        public override PluginResource CreatePluginResource() => null;
        public override void SetPluginResource(PluginResource res) { }
        public override void ControlInstanceResource(DrawSchedule schd, AudioSetting setting) { }
        public override void ClearInstanceResource() { }
        public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting) { }
        public override void OnClearInstanceResource() { }
        public override bool isResourceReady(DrawSchedule schd) => true;
        public override bool isReadyToDraw(DrawSchedule schd) => true;
        public override object deepCopy() => MemberwiseClone();
        public override void save(ProjectWriter writer) { }
        public override int Width => 320;
        public override int Height => 240;
        public override double FrameRate => 25;
    }

    /// <summary>
    /// Has no ExtList, unlike the file plug-ins, so it claims no extension.
    /// </summary>
    [PluginInfo("test", "title", 1, 2, 3)]
    public class TitleSource : TextSourceElement
    {
        public override PluginResource CreatePluginResource() => null;
        public override void SetPluginResource(PluginResource res) { }
        public override void ControlInstanceResource(DrawSchedule schd, AudioSetting setting) { }
        public override void ClearInstanceResource() { }
        public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting) { }
        public override void OnClearInstanceResource() { }
        public override bool isResourceReady(DrawSchedule schd) => true;
        public override bool isReadyToDraw(DrawSchedule schd) => true;
        public override object deepCopy() => MemberwiseClone();
        public override void save(ProjectWriter writer)
        {
            writer.beginNode("Title");
            writer.endNode();
        }
        public override int Width => 640;
        public override int Height => 480;
        public override double FrameRate => 30;
    }

    /// <summary>A particle effect whose OnDraw draws the input once and answers DrawResult.</summary>
    [PluginInfo("test", "sparkle", 1, 0, 0, CharCode = "sparkle", Category = EffectElementCategoryKey.Pen)]
    public class SparkleEffect : SimpleParticleEffectElement
    {
        /// <summary>
        /// The value OnDraw returns; set it to false to make the effect report a failed draw.
        /// </summary>
        public bool DrawResult = true;
        /// <summary>
        /// The last resource passed to SetPluginResource, stored before the base class handles it.
        /// </summary>
        public PluginResource Given;
        /// <summary>
        /// Exposes the base class's maskVertex so tests can watch it being created, reused and
        /// cleared.
        /// </summary>
        public Vertex MaskVertex => maskVertex;

        public override void SetPluginResource(PluginResource res)
        {
            Given = res;
            base.SetPluginResource(res);
        }

        /// <summary>
        /// Records exactly one draw from input to output. EffectTests shows that the base class
        /// adds its mask draws only when this returns true.
        /// </summary>
        protected override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
        {
            Drawing.Draw(new DrawArg { RenderingTarget = output, Texture0 = input });
            return DrawResult;
        }

        public override object deepCopy() => MemberwiseClone();
        public override void save(ProjectWriter writer) { }
        /// <summary>
        /// Size and rate follow the attached source, so SourceElement must be set before these are
        /// read, or they throw NullReferenceException.
        /// </summary>
        public override int Width => SourceElement.Width;
        public override int Height => SourceElement.Height;
        public override double FrameRate => SourceElement.FrameRate;
    }

    /// <summary>A capture device plug-in that raises its events when the device reports.</summary>
    [PluginInfo("test", "captor", 1, 0, 0)]
    public class TestCaptor : CaptureSourceElement
    {
        /// <summary>
        /// ChosenAudio starts as "unset" rather than null. A null afterwards therefore shows that
        /// ChooseDevice was called and was passed null.
        /// </summary>
        public string ChosenVideo, ChosenAudio = "unset";
        public bool Disposed;

        public override bool ChooseDevice(string video_device, string audio_device)
        {
            ChosenVideo = video_device;
            ChosenAudio = audio_device;
            return true;
        }

        /// <summary>
        /// Each device callback raises its matching public event at once, with the same arguments.
        /// </summary>
        public override void OnAnalyzedGrabInfo(bool isVideo, bool isAudio) => raise_OnAnalyzed(isVideo, isAudio);
        public override void OnRenderedSampleVideoData() => raise_OnRenderedVideoData();
        public override void OnRenderedSampleAudioData() => raise_OnRenderedAudioData();
        public override void OnResolutionChanged(int width, int height) => raise_OnResolutionChangedEvt(width, height);
        public override void OnRenderingError(Exception exception) => raise_OnRenderingErrorEvt(exception);

        /// <summary>
        /// Records the disposing flag before the base class releases its own part.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Disposed = disposing;
            base.Dispose(disposing);
        }

        public override int Width => 720;
        public override int Height => 480;
        public override double FrameRate => 29.97;

        /// <summary>
        /// The remaining overrides do nothing: no drawing, no audio packet, empty device lists,
        /// YV12 as the colour format and no device interface or controller.
        /// </summary>
        public override void OnDraw(TargetTexture output, DrawSchedule info) { }
        public override AudioPacket onRenderAudio(DrawSchedule info) => null;
        public override void SetUpInterfaceToDevices() { }
        public override void ShutDownInterfaceToDevices() { }
        public override SortedList<string, string> GetConnectedVideoDevicesNameList() => new SortedList<string, string>();
        public override SortedList<string, string> GetConnectedAudioDevicesNameList() => new SortedList<string, string>();
        public override ValueType getMediaInfo() => mediaInfo;
        public override void TransferDeviceCommand(CaptureDeviceMode cmd) { }
        public override bool HasInterfaceToDevices() => false;
        public override bool HasDeviceController() => false;
        public override void WriteDeviceToFile(string file_path, string audio_device, int bitrate_index) { }
        public override void WriteDeviceToFile(string file_path) { }
        public override void WriteFileToDevice(string file_path) { }
        public override void CancelWriting() { }
        public override CaptureDeviceMode GetCaptureDeviceMode() => default(CaptureDeviceMode);
        public override ColorFmt GetColorFmt() => ColorFmt.YV12;
        public override void SetOutputTexture(Texture texture) { }
        public override unsafe void GetAudioSetting(AudioSetting* setting) { }
        public override void SetOutputAudioPacket(AudioPacket packet) { }
        public override PixelShader GetYUY2ToRGBPixelShader() => null;
        public override StaticTexture GetMaskTexture() => null;
        public override CaptureOutputFormat GetOutputFormat() => default(CaptureOutputFormat);
        public override CapturePreviewVideoRenderFormat GetPreviewVideoRenderFormat() => default(CapturePreviewVideoRenderFormat);
    }
}
