/*
 * Exercises the transition registry and each transition's drawing by running a transition against
 * two fresh render targets and reading the draw records that Drawing.Draws gathers during the
 * call. Apply notes the record count before the call and slices after it, so each test sees only
 * its own draws even though the list is shared. The constructor starts TestEngine before any
 * drawing. Field reads private fields through reflection so the dispose tests can check which
 * resources stay unmarked after a simulated device loss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using melvimex;
using Xunit;

public class TransitionTests
{
    /// <summary>
    /// Row-major 4x4 identity matrix passed as the transform, so tests can check that it reaches
    /// the shader values unchanged.
    /// </summary>
    static readonly float[] identity = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

    public TransitionTests()
    {
        // xUnit builds a new instance for every test, so this runs before each one.
        TestEngine.Start();
    }

    /// <summary>Applies the transition and returns the draws the stand-in recorded meanwhile.</summary>
    static List<Drawing.DrawRecord> Apply(ITransition transition, float progress, int flags = 0, float gradient = 0,
        int width = 320, int height = 240)
    {
        // Records from earlier tests stay in the shared list, so the current length marks where
        // this call's draws begin.
        int start = Drawing.Draws.Count;
        using (var target = new CycleTarget(width, height))
        using (var input = new CycleTarget(width, height))
        {
            var param = new ITransition.Parameter { progress = progress, flags = flags, transform = identity, progressGradient = gradient };
            // Both targets have the requested size and are disposed as soon as apply returns.
            transition.apply(target, input, param);
        }
        return Drawing.Draws.Skip(start).ToList();
    }

    static T Field<T>(object owner, string name)
    {
        // Walks from the runtime type up through its base classes, because GetField with NonPublic
        // does not return private fields declared on a base type.
        for (Type type = owner.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null) return (T)field.GetValue(owner);
        }
        throw new MissingFieldException(name);
    }

    [Fact]
    public void EveryCodeFindsItsTransitionInAndOut()
    {
        // Reads every public static field of TransitionCharCodes; the count of 22 pins the size of
        // the code table.
        var codes = typeof(TransitionCharCodes).GetFields().Select(f => (string)f.GetValue(null)).ToList();
        Assert.Equal(22, codes.Count);
        foreach (string code in codes)
        {
            TransitionData data = TransitionHelper.getInTransition(code);
            Assert.Equal(code, data.CharCode);
            // The in and out lookups must return the very same TransitionData object for each
            // code.
            Assert.Same(data, TransitionHelper.getOutTransition(code));
            Assert.False(string.IsNullOrEmpty(data.Name));
            Assert.NotNull(data.Transition);
        }
        // The lookup is case-sensitive: "Wipe_left" misses, although the lowercase form is used
        // elsewhere in these tests.
        Assert.Null(TransitionHelper.getInTransition("Wipe_left"));
        Assert.Null(TransitionHelper.getOutTransition("none"));
        Assert.Equal("Wipe left", TransitionHelper.getInTransition(TransitionCharCodes.WipeLeft).Name);
        Assert.IsType<EmphasizeTransition>(TransitionHelper.getInTransition(TransitionCharCodes.Glow).Transition);
    }

    [Fact]
    public void OverlapAndWhiteCachesShareOneInstance()
    {
        TransitionData blur = TransitionHelper.getInTransition(TransitionCharCodes.Blur);
        Assert.Same(blur.Transition, TransitionHelper.getOutTransition(TransitionCharCodes.Blur).Transition);
        // Blur's in and out entries share one transition instance, while XBlur has a separate one.
        Assert.NotSame(blur.Transition, TransitionHelper.getInTransition(TransitionCharCodes.XBlur).Transition);
        TransitionData white = TransitionHelper.getInTransition(TransitionCharCodes.White);
        Assert.Same(white.Transition, white.Transition);
        TransitionData move = TransitionHelper.getInTransition(TransitionCharCodes.MoveLeft);
        // White returns the same object on every read of Transition, but MoveLeft returns a new
        // one each time.
        Assert.NotSame(move.Transition, move.Transition);
    }

    [Theory]
    [InlineData("wipe_right", "WipeX", 0.4f, 0.6f)]
    [InlineData("wipe_bottom", "WipeY", 0.4f, 0.6f)]
    [InlineData("wipe_left", "WipeX", 0.6f, 0.4f)]
    [InlineData("wipe_top", "WipeY", 0.6f, 0.4f)]
    public void WipeEdgeIsTwoTenthsWideInEveryDirection(string code, string technique, float visible, float invisible)
    {
        // At progress 0.5 the soft edge spans 0.4 to 0.6, and left and top swap the visible and
        // invisible bounds. The second draw samples the target that the wipe pass wrote.
        List<Drawing.DrawRecord> draws = Apply(TransitionHelper.getInTransition(code).Transition, 0.5f);
        Assert.Equal(2, draws.Count);
        Assert.Equal(technique, draws[0].Technique);
        Assert.Equal(visible, (float)draws[0].Values["visible"], 5);
        Assert.Equal(invisible, (float)draws[0].Values["invisible"], 5);
        Assert.Equal(TextureFiltering.Point, draws[0].Arg.TextureFilter);
        Assert.Same(draws[0].Arg.RenderingTarget, draws[1].Arg.Texture0);
    }

    [Fact]
    public void MoveEasesOutAndMirrorsWithANegativeGradient()
    {
        ITransition left = TransitionHelper.getInTransition(TransitionCharCodes.MoveLeft).Transition;
        // An offset of -0.25 at progress 0.5 fits a quadratic ease-out: 1 - (1 - 0.5)^2 = 0.75 of
        // the distance covered, leaving a quarter.
        Drawing.DrawRecord forward = Apply(left, 0.5f).Single();
        Assert.Equal("Move", forward.Technique);
        Assert.Equal(new[] { -0.25f, 0f }, (float[])forward.Values["offset"]);
        Assert.Equal(1.0f, forward.Values["alpha"]);
        Assert.Equal(identity, (float[])forward.Values["transform"]);

        // A gradient of -1 mirrors the curve, so three quarters of the distance remain at the same
        // progress.
        Assert.Equal(new[] { -0.75f, 0f }, (float[])Apply(left, 0.5f, gradient: -1).Single().Values["offset"]);
        Drawing.DrawRecord top = Apply(TransitionHelper.getInTransition(TransitionCharCodes.MoveTopAlpha).Transition, 0.5f).Single();
        Assert.Equal(new[] { 0f, 0.25f }, (float[])top.Values["offset"]);
        // The alpha variant moves along +y and takes its alpha from progress.
        Assert.Equal(0.5f, top.Values["alpha"]);
    }

    [Fact]
    public void ZoomScaleGoesFromItsStartToOne()
    {
        Drawing.DrawRecord draw = Apply(TransitionHelper.getInTransition(TransitionCharCodes.ZoomIn).Transition, 0.5f).Single();
        Assert.Equal("Zoom", draw.Technique);
        // The numbers fit linear interpolation from the start scale to 1: ZoomIn gives 2 + (1 - 2)
        // * 0.5 = 1.5, and a start of 0.8 gives 0.8 + 0.2 * 0.5 = 0.9.
        Assert.Equal(1.5f, draw.Values["zoomParam"]);
        Assert.Equal(0.5f, draw.Values["alpha"]);
        Assert.Equal(0.9f, (float)Apply(new ZoomTransition(0.8f), 0.5f).Single().Values["zoomParam"], 5);
    }

    [Fact]
    public void OverlapBlursInPassesAndShrinksLargeInputWhenAsked()
    {
        ITransition blur = TransitionHelper.getInTransition(TransitionCharCodes.Blur).Transition;
        List<Drawing.DrawRecord> draws = Apply(blur, 0.5f);
        // Four blur passes come first, then a Fade, then a final draw with no technique.
        Assert.Equal(new[] { "Blur", "Blur", "Blur", "Blur", "Blur", "Fade", null }, draws.Select(d => d.Technique));
        float[] second_pass = (float[])draws[1].Values["blurParam"];
        // The blur offset is 16 pixels scaled by progress and normalised by size: 16 / 320 * 0.5 =
        // 0.025 across and 16 / 240 * 0.5 vertically.
        Assert.Equal(16f / 320 * 0.5f, second_pass[2], 6);
        Assert.Equal(16f / 240 * 0.5f, second_pass[3], 6);
        Assert.Equal(-second_pass[2], second_pass[0]);
        // The passes ping-pong between targets: each reads what the previous pass wrote and never
        // samples its own render target.
        Assert.Same(draws[0].Arg.RenderingTarget, draws[1].Arg.Texture0);
        Assert.NotSame(draws[1].Arg.Texture0, draws[1].Arg.RenderingTarget);
        Assert.Equal(0.5f, draws[5].Values["alpha"]);

        // With flags 2|1 on a 1280x960 input the blur runs at 640x480, two more draws appear, the
        // seventh renders at full width, and the Fade alpha becomes 1.
        draws = Apply(blur, 0.5f, flags: 2 | 1, width: 1280, height: 960);
        Assert.Equal(9, draws.Count);
        Assert.Equal(640, draws[0].Arg.RenderingTarget.actualWidth);
        Assert.Equal(480, draws[0].Arg.RenderingTarget.actualHeight);
        Assert.Equal(1280, draws[6].Arg.RenderingTarget.actualWidth);
        Assert.Equal(1.0f, draws[7].Values["alpha"]);

        // Plain Overlap skips blurring entirely and only fades.
        Assert.Equal(new[] { "Fade", null }, Apply(TransitionHelper.getInTransition(TransitionCharCodes.Overlap).Transition, 0.5f).Select(d => d.Technique));
    }

    [Fact]
    public void WhiteFadesThroughWhiteAtItsProgress()
    {
        List<Drawing.DrawRecord> draws = Apply(TransitionHelper.getInTransition(TransitionCharCodes.White).Transition, 0.25f);
        Assert.Equal("White", draws[0].Technique);
        Assert.Equal(0.25f, draws[0].Values["progress"]);
        Assert.Equal(2, draws.Count);
    }

    [Fact]
    public void GlowBlursInFiveWideningPassesAndAddsOntoTheInput()
    {
        // Eight draws in all: a scale-10 pass, five blur passes, an additive pass, and a final
        // copy.
        List<Drawing.DrawRecord> draws = Apply(new EmphasizeTransition(), 0.5f);
        Assert.Equal(8, draws.Count);
        Assert.Equal(10f, draws[0].Values["scale"]);
        float step = 3f / 640 * 0.5f;
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal("Blur", draws[1 + i].Technique);
            // Each pass widens by half a step: the first is 0.5 * step ≈ 0.00117 and the fifth is
            // 2.5 * step.
            Assert.Equal((i + 1) * 0.5f * step, ((float[])draws[1 + i].Values["blurParam"])[2], 6);
        }
        Assert.Equal(DrawArg.DestColorOp.Add, draws[6].Arg.destColorOp);
        // The additive pass keeps its target's existing contents, so the glow lands on top of the
        // input.
        Assert.True(draws[6].Arg.notClearRenderTarget);
        Assert.Same(draws[6].Arg.RenderingTarget, draws[7].Arg.Texture0);
    }

    [Fact]
    public void AtFullProgressEveryTransitionPassesTheInputThrough()
    {
        foreach (TransitionData data in TransitionData.In)
        {
            // At progress 1 every transition collapses to a single draw that takes the input's
            // size and the identity transform.
            Drawing.DrawRecord draw = Apply(data.Transition, 1f, flags: 4, width: 200, height: 100).Single();
            Assert.Equal(TextureFiltering.Linear, draw.Arg.TextureFilter);
            Assert.Equal(new[] { 200f, 100f }, (float[])draw.Values["refResolution"]);
            Assert.Equal(identity, (float[])draw.Values["transform"]);
        }
        // Without flag 4 the same pass uses point filtering, so that flag is what selects linear
        // filtering.
        Assert.Equal(TextureFiltering.Point, Apply(new WhiteTransition(), 1f).Single().Arg.TextureFilter);
    }

    [Fact]
    public void DisposingATransitionDisposesItsEffectsAndWorkTarget()
    {
        var glow = new EmphasizeTransition();
        var work = Field<CycleTarget>(glow, "workTarget");
        var resources = new DeviceResource[] {
            Field<DrawingEffect>(glow, "drawEffect"), Field<DrawingEffect>(glow, "auxEffect"),
            Field<DrawingEffect>(glow, "blurEffect"), work.GetTargetTexture(), work.GetRefTexture() };
        // A target left alive shows that onLostDevice still marks resources that have not been
        // disposed.
        var live = new CycleTarget(8, 8);
        glow.Dispose();

        DrawingResourceManager.onLostDevice();
        Assert.All(resources, r => Assert.False(r.Lost));
        Assert.True(live.GetTargetTexture().Lost);
        // Resetting the device keeps the lost state from leaking into later tests.
        DrawingResourceManager.onResetDevice();
        live.Dispose();
    }

    [Fact]
    public void RectVertexCacheGivesOneVertexPerSize()
    {
        Vertex vertex = RectVertexCache.GetRectVertex(123, 45);
        Assert.Same(vertex, RectVertexCache.GetRectVertex(123, 45));
        // The cache is keyed on the ordered pair, so 123x45 and 45x123 are different entries.
        Assert.NotSame(vertex, RectVertexCache.GetRectVertex(45, 123));
        Assert.Equal((123, 45), (vertex.Width, vertex.Height));
    }

    [Fact]
    public void VertexHolderDisposesItsVertex()
    {
        Vertex vertex = Drawing.CreateRectVertex(Drawing.CacheSpace.Effect, 4, 4, false);
        var holder = new VertexHolder(vertex);
        Assert.Same(vertex, holder.GetVertex());
        holder.Dispose();
        DrawingResourceManager.onLostDevice();
        Assert.False(vertex.Lost);
        DrawingResourceManager.onResetDevice();
        // A holder with a null vertex must dispose without throwing.
        new VertexHolder(null).Dispose();
    }
}
