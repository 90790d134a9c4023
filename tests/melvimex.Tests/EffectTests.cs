/*
 * Tests of effects, parameters, preset animations and capture elements, run through the engine
 * against the stub device and the test plug-ins. Drawing is checked through the records that the
 * stub's Drawing.Draw leaves in Drawing.Draws. Each test reads only the records added after a
 * noted count, because the list is shared and is never cleared here. The sprite tests write a
 * small PNG header to a temporary file, build a particle resource from it and delete the file at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using melvimex;
using melvimex.TestPlugins;
using Xunit;

public class EffectTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the engine is started before every one of
    /// them.
    /// </summary>
    public EffectTests()
    {
        TestEngine.Start();
    }

    /// <summary>The start of a PNG file: signature and IHDR with the size.</summary>
    static string Png(int width, int height)
    {
        // Writes 24 bytes: 16 of signature and chunk header, then the width and height as four
        // bytes each. Those bytes are reversed from BitConverter's order on a little-endian
        // machine into the big-endian order the stub reads at offsets 16 and 20.
        string path = TestEngine.TempPath("sprites.png");
        var bytes = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }
            .Concat(BitConverter.GetBytes(width).Reverse()).Concat(BitConverter.GetBytes(height).Reverse()).ToArray();
        File.WriteAllBytes(path, bytes);
        return path;
    }

    static ParticleEffectElementResource SpriteResource(out string png)
    {
        // The texture is 128 by 32 pixels. The stars sequence cuts 4 frames of 32 pixels, so each
        // frame spans 32 / 128 = 0.25 of the width.
        png = Png(128, 32);
        var resource = new ParticleEffectElementResource { Factory = new C_Factory(), CopyShader = new PixelShader("copy.pso") };
        // The texture must be added first: a sequence on a file that was never added is dropped,
        // as the resource test shows.
        resource.AddTexture(png);
        resource.AddSpriteSequences("stars", png, 4, 32);
        return resource;
    }

    [Fact]
    public void ParticleDrawMasksThePenLayerOnlyWhenTheSwitchIsOn()
    {
        // "sparkle" matches the CharCode in the plug-in's PluginInfo, and a.mp4 resolves to one of
        // the 640×480 movie plug-ins.
        var effect = (SparkleEffect)Engine.CreateEffectElement("sparkle");
        effect.SourceElement = Engine.CreateFileSourceElement("a.mp4", 0, false);
        string png;
        effect.SetPluginResource(SpriteResource(out png));
        var input = new TargetTexture(640, 480, 640, 480, ColorFmt.A8R8G8B8);
        var output = new TargetTexture(640, 480, 640, 480, ColorFmt.A8R8G8B8);
        var at_zero = new DrawSchedule(0);
        // ControlInstanceResource has not yet created the instance resources, so Draw refuses and
        // returns false.
        Assert.False(effect.Draw(input, output, at_zero));

        effect.ControlInstanceResource(at_zero, default(AudioSetting));
        Assert.True(effect.isReadyToDraw(at_zero));
        // Drawing.Draws is shared, so only the draws added after this count belong to the next
        // call.
        int start = Drawing.Draws.Count;
        Assert.True(effect.Draw(input, output, at_zero));
        Assert.Same(output, Drawing.Draws.Skip(start).Single().Arg.RenderingTarget);

        // The pen switch is set without keys, so it holds at every time. InvertMask changes only
        // at its key at 100, so the two draws below differ in the mask shader.
        var pen = (ParamCheckBox)effect.findParam("EffectPenSwitch");
        pen.ValueNotAnimated = true;
        ((ParamCheckBox)effect.findParam("InvertMask")).SetValue(100, true);
        start = Drawing.Draws.Count;
        Assert.True(effect.Draw(input, output, at_zero));
        Assert.True(effect.Draw(input, output, new DrawSchedule(100)));
        List<DrawArg> draws = Drawing.Draws.Skip(start).Select(d => d.Arg).ToList();
        // With the pen layer on, each Draw records three draws. The first two draws' targets
        // become Texture2 and Texture0 of the third, with input as Texture1, and the third writes
        // into output. The sprite frame in the second draw moves from U0 0 at time 0 to 0.25 at
        // time 100.
        Assert.Equal(6, draws.Count);
        Assert.Equal(DrawArg.DestColorOp.Add, draws[1].destColorOp);
        Assert.Equal(0f, draws[1].Vertex.U0);
        Assert.Equal(0.25f, draws[4].Vertex.U0);
        Assert.Same(Engine.resource.colorMask, draws[2].PixelShader);
        // At 100 InvertMask is on, so the third draw uses the inverted mask shader.
        Assert.Same(Engine.resource.invColorMask, draws[5].PixelShader);
        Assert.Same(draws[0].RenderingTarget, draws[2].Texture2);
        Assert.Same(draws[1].RenderingTarget, draws[2].Texture0);
        Assert.Same(input, draws[2].Texture1);
        Assert.Same(output, draws[2].RenderingTarget);
        // The mask draw covers the source's 640×480 size.
        Assert.Equal((640, 480), (draws[2].Vertex.Width, draws[2].Vertex.Height));

        // When OnDraw reports failure, only its own draw is recorded and the mask draws are
        // skipped.
        effect.DrawResult = false;
        start = Drawing.Draws.Count;
        Assert.False(effect.Draw(input, output, at_zero));
        Assert.Equal(1, Drawing.Draws.Count - start);
        File.Delete(png);
    }

    [Fact]
    public void MaskVertexFollowsTheSourceSizeAndTheInstanceLifecycle()
    {
        var effect = (SparkleEffect)Engine.CreateEffectElement("sparkle");
        effect.SourceElement = Engine.CreateFileSourceElement("a.mp4", 0, false);
        var schedule = new DrawSchedule(0);
        // The first call creates the mask vertex at the source's size. A second call with the same
        // source keeps the same object.
        effect.ControlInstanceResource(schedule, default(AudioSetting));
        Vertex first = effect.MaskVertex;
        Assert.Equal(640, first.Width);
        effect.ControlInstanceResource(schedule, default(AudioSetting));
        Assert.Same(first, effect.MaskVertex);

        // a.jpg is claimed only by LockedSource, so the source is now 320×240 and the vertex is
        // rebuilt at that size.
        effect.SourceElement = Engine.CreateFileSourceElement("a.jpg", 0, false);
        effect.ControlInstanceResource(schedule, default(AudioSetting));
        Assert.Equal((320, 240), (effect.MaskVertex.Width, effect.MaskVertex.Height));

        // Clearing drops the vertex and returns the state to standby. The second clear below must
        // not throw.
        effect.ClearInstanceResource();
        Assert.Null(effect.MaskVertex);
        Assert.Equal(ParticleEffectState.standby, effect.InstanceResourceState);
        Assert.False(effect.isResourceReady(schedule));
        effect.ClearInstanceResource();
    }

    [Fact]
    public void ParticleResourceCutsFramesAndDisposesAReplacedFactory()
    {
        string png;
        ParticleEffectElementResource resource = SpriteResource(out png);
        C_SpriteSequence stars = resource.Factory.SpriteSequences["stars"];
        // Frames step by 32 / 128 = 0.25 in U, and each is 32 pixels wide.
        Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f }, stars.Select(s => s.Vertex.U0));
        Assert.All(stars, s => Assert.Equal(32, s.Size));

        // not-loaded.png was never added with AddTexture, so no sequence is created for it.
        resource.AddSpriteSequences("none", "not-loaded.png", 2, 32);
        Assert.False(resource.Factory.SpriteSequences.ContainsKey("none"));
        Texture texture = resource.Factory.Textures[png];
        // Replacing the factory disposes the old one. Its texture is then no longer told of device
        // loss, so Lost stays false.
        resource.Factory = new C_Factory();
        DrawingResourceManager.onLostDevice();
        Assert.False(texture.Lost);
        // Resets the manager so later tests start with the device not lost.
        DrawingResourceManager.onResetDevice();

        // Without a Factory, both adds do nothing and the factory stays null.
        var empty = new ParticleEffectElementResource();
        empty.AddTexture(png);
        empty.AddSpriteSequences("stars", png, 4, 32);
        Assert.Null(empty.Factory);
        File.Delete(png);
    }

    [Fact]
    public void ParamsInterpolateOrHoldBetweenKeys()
    {
        // With no keys, a number param gives its initial value. With keys, it holds the first
        // key's value before that key and the last key's value after the last one. Between keys it
        // interpolates linearly: 150 is halfway from 10 to 20, giving 15.
        var level = new ParamDouble("Level", 3);
        Assert.Equal(3, level.GetValue(50));
        level.SetValue(100, 10);
        level.SetValue(200, 20);
        Assert.Equal(10, level.GetValue(0));
        Assert.Equal(15, level.GetValue(150));
        Assert.Equal(20, level.GetValue(999));

        // A check box steps: its value changes exactly at a key (100 gives false), and before the
        // first key it keeps the value given at construction.
        var check = new ParamCheckBox("On", true);
        check.SetValue(100, false);
        check.SetValue(200, true);
        Assert.True(check.GetValue(99));
        Assert.False(check.GetValue(100));
        Assert.True(check.GetValue(250));
    }

    [Fact]
    public void PresetAnimationsAreFoundByExactCodeAndComputeTheirTransform()
    {
        // Lookup is by exact, case-sensitive CharCode, so move_bottom finds nothing because the
        // list holds move_Bottom.
        Assert.Equal(new[] { "ken_burns", "move_left", "move_right", "move_top", "move_Bottom" }, PresetAnimationData.All.Select(a => a.CharCode));
        Assert.Null(PresetAnimationHelper.getPresetAnimation("move_bottom"));
        PresetAnimationData ken_burns = PresetAnimationHelper.getPresetAnimation("ken_burns");
        Assert.Equal("Ken Burns", ken_burns.Name);
        // Each read of Animation gives a new object.
        Assert.NotSame(ken_burns.Animation, ken_burns.Animation);

        var config = new PresetAnimationConfiguration { kenBurnsCenterStartX = 0, kenBurnsCenterEndX = 1, kenBurnsCenterStartY = 1, kenBurnsCenterEndY = 0, kenBurnsScaleStart = 1, kenBurnsScaleEnd = 2, moveSpeed = 0.5f };
        double x, y, scale;
        // Linear ken burns at t = 0.25 gives x = 0 + 0.25 × (1 − 0) = 0.25, y = 1 − 0.25 = 0.75
        // and scale = 1 + 0.25 × (2 − 1) = 1.25.
        ken_burns.Animation.getTransform(config, 0.25, out x, out y, out scale);
        Assert.Equal((0.25, 0.75, 1.25), (x, y, scale));
        // The Smooth values put 3t² − 2t³ = 0.15625 at t = 0.25 in place of t: x = 0.15625, y = 1
        // − 0.15625 = 0.84375 and scale = 1.15625.
        config.kenBurnsInterpolation = KenBurnsInterpolation.Smooth;
        ken_burns.Animation.getTransform(config, 0.25, out x, out y, out scale);
        Assert.Equal((0.15625, 0.84375, 1.15625), (x, y, scale));

        // Both move presets checked here leave scale at 1.0.
        PresetAnimationHelper.getPresetAnimation("move_left").Animation.getTransform(config, 0.5, out x, out y, out scale);
        Assert.Equal((0.25, 0.5, 1.0), (x, y, scale));
        PresetAnimationHelper.getPresetAnimation("move_Bottom").Animation.getTransform(config, 1, out x, out y, out scale);
        Assert.Equal((0.5, 1.0, 1.0), (x, y, scale));
    }

    [Fact]
    public void CaptureElementRaisesItsEventsAndChoosesTheVideosOwnAudio()
    {
        // TestCaptor is the only capture plug-in among the test plug-ins, so the graph's Source is
        // one.
        var captor = (TestCaptor)Engine.CreateCaptureGraph().Source;
        // 1,000,000,000 / 29.97 = 33,366,700.03, which matches OneFrameTime as a whole number
        // derived from the captor's FrameRate.
        Assert.Equal(33366700, captor.OneFrameTime);
        // The one-argument overload passes null as the audio device, replacing the "unset"
        // starting value.
        Assert.True(captor.ChooseDevice("camera"));
        Assert.Equal("camera", captor.ChosenVideo);
        Assert.Null(captor.ChosenAudio);

        var events = new List<string>();
        captor.OnAnalyzed += (video, audio) => events.Add("analyzed " + video + " " + audio);
        captor.OnRenderedVideoData += () => events.Add("video");
        captor.OnRenderedAudioData += () => events.Add("audio");
        captor.OnResolutionChangedEvt += (w, h) => events.Add(w + "x" + h);
        captor.OnRenderingErrorEvt += e => events.Add(e.Message);
        captor.OnAnalyzedGrabInfo(true, false);
        captor.OnRenderedSampleVideoData();
        captor.OnRenderedSampleAudioData();
        captor.OnResolutionChanged(1920, 1080);
        captor.OnRenderingError(new Exception("dropped"));
        // Each callback raised its event at once, so the log follows the call order.
        Assert.Equal(new[] { "analyzed True False", "video", "audio", "1920x1080", "dropped" }, events);

        // Dispose() reaches the captor's Dispose(bool) with disposing true.
        captor.Dispose();
        Assert.True(captor.Disposed);
    }
}
