/*
 * Six shader-driven transitions built on TransitionBase, each drawing with the drawEffect loaded
 * from the .fxo path it passes to the base constructor. In every apply, a progress of 1 or more
 * skips the shader and copies input's ref texture to target through
 * TransitionHelper.applyTransform. Below 1, Emphasize, Wipe, White and Overlap first render into
 * the input target's own textures and then transform that result into target. Move and Zoom
 * instead draw input straight into target and pass param.transform to the shader as a matrix. Any
 * extra GPU objects a class creates are released in its ReleaseResources override.
 */
using System;
using melvimex;

/* Emphasizes the input with a scaled, blurred glow added on top. */
internal sealed class EmphasizeTransition : TransitionBase {
    /// <summary>
    /// A second effect used only for the blur passes; it is disposed together with workTarget in
    /// ReleaseResources.
    /// </summary>
    private readonly DrawingEffect blurEffect;
    /// <summary>
    /// A fixed 640x480 scratch target that holds the glow layer whatever the input size.
    /// </summary>
    private readonly CycleTarget workTarget;

    public EmphasizeTransition() : base(@"Transition\emphasize.fxo") {
        blurEffect = new DrawingEffect(@"Transition\blur.fxo");
        workTarget = new CycleTarget(640, 480);
    }

    public sealed override void apply
    (CycleTarget target, CycleTarget input, ITransition.Parameter param) {
        if (param.progress >= 1.0d) {
            TransitionHelper.applyTransform(target.GetTargetTexture(), input.GetRefTexture(), param);
        } else {
            drawEffect.setTechnique("Emphasize");
            // The glow scale shrinks linearly as the transition runs, e.g. progress 0 gives 20,
            // 0.5 gives 10, and nearing 1 it approaches 0.
            drawEffect.setFloat("scale", (float)((1.0d - param.progress) * 20.0d));
            // Renders the emphasized copy of input into workTarget; the blur passes below then
            // work on that copy, not on input.
            Drawing.Draw(new DrawArg {
                RenderingTarget = workTarget.GetTargetTexture(),
                Texture0 = input.GetRefTexture(),
                Effect = drawEffect,
                Vertex = RectVertexCache.GetRectVertex(workTarget.ActualWidth, workTarget.ActualHeight),
            });
            blurEffect.setTechnique("Blur");
            // The blur step is three pixels of workTarget, converted to texture units and fading
            // with progress, e.g. width 640 at progress 0.5 gives 3/640*0.5 ≈ 0.00234.
            var w = (float)(3.0d / workTarget.ActualWidth * (1.0d - param.progress));
            var blurParam = new float[4];
            // Five passes spread the blur further each time: offsets of 0.5w, 1.0w, 1.5w, 2.0w and
            // 2.5w.
            for (int i = 0 ; i < 5 ; ++i) {
                var distance = (float)((i + 1) * 0.5d * w);
                // The parameter is laid out as {-d, -d, d, d}, the same offset applied on both
                // axes in both directions.
                blurParam[1] = -distance;
                blurParam[0] = blurParam[1];
                blurParam[3] = distance;
                blurParam[2] = distance;
                blurEffect.setFloatArray("blurParam", blurParam);
                DrawCycledFlag(blurEffect, workTarget, false);
            }
            // Adds the blurred glow onto input's ref texture in place, so its contents must not be
            // cleared. Linear filtering is needed because the 640x480 glow is stretched to input's
            // actual size.
            Drawing.Draw(new DrawArg {
                RenderingTarget = input.GetRefTexture(),
                Texture0 = workTarget.GetTargetTexture(),
                notClearRenderTarget = true,
                Vertex = RectVertexCache.GetRectVertex(input.ActualWidth, input.ActualHeight),
                TextureFilter = TextureFiltering.Linear,
                destColorOp = DrawArg.DestColorOp.Add,
            });
            // Passes the ref texture that now carries the glow, so target receives input plus
            // glow.
            TransitionHelper.applyTransform(target.GetTargetTexture(), input.GetRefTexture(), param);
        }
    }

    /// <summary>
    /// The nested finally blocks make base resources, workTarget and blurEffect each get released
    /// even if an earlier release throws. The finalizer path (disposing false) touches only the
    /// base, not these managed objects.
    /// </summary>
    protected sealed override void ReleaseResources(bool disposing) {
        if (disposing) {
            try {
                base.ReleaseResources(true);
            } finally {
                try {
                    workTarget.Dispose();
                } finally {
                    blurEffect.Dispose();
                }
            }
        } else {
            base.ReleaseResources(false);
        }
    }
} // class

/* Wipes the input in with a soft edge. */
internal sealed class WipeTransition : TransitionBase {
    /// <summary>
    /// Selects both the shader technique and whether the wipe edges run upward from 0 or downward
    /// from 1.
    /// </summary>
    private readonly WipeDirection direction;

    public WipeTransition(WipeDirection direction) : base("Transition\\wipe.fxo") {
        this.direction = direction;
    }

    public sealed override void apply
    (CycleTarget target, CycleTarget input, ITransition.Parameter param) {
        if (param.progress >= 1.0d) {
            TransitionHelper.applyTransform(target.GetTargetTexture(), input.GetRefTexture(), param);
        } else {
            // Progress is stretched by 1.2 so that the 0.2-wide soft band, which trails the
            // leading edge, can fully cross the image. For example, progress 0.5 gives 0.6, so
            // visible is 0.4 and invisible is 0.6; the reverse directions mirror these to 0.6 and
            // 0.4.
            float progress = param.progress * 1.2f;
            float invisible = 0, visible = 0;
            string techname = null;

            switch (direction) {
            case WipeDirection.Vertical:
                visible = progress - 0.2f;
                invisible = progress;
                techname = "WipeY";
                break;
            case WipeDirection.Horizontal:
                visible = progress - 0.2f;
                invisible = progress;
                techname = "WipeX";
                break;
            case WipeDirection.HorizontalReverse:
                visible = (float)(1.0d - (progress - 0.2f));
                invisible = (float)(1.0d - progress);
                techname = "WipeX";
                break;
            case WipeDirection.VerticalReverse:
                visible = (float)(1.0d - (progress - 0.2f));
                invisible = (float)(1.0d - progress);
                techname = "WipeY";
                break;
            }
            // Cycle is called before the effect draw, and the result is read from input's target
            // texture rather than its ref texture.
            input.Cycle();
            drawEffect.setTechnique(techname);
            drawEffect.setFloat("visible", visible);
            drawEffect.setFloat("invisible", invisible);
            this.DrawCycledWithEffect(input, true);
            TransitionHelper.applyTransform(target.GetTargetTexture(), input.GetTargetTexture(), param);
        }
    }

    /// <summary>
    /// Reverse values run the wipe edges from 1 toward 0 on the same axis as their forward
    /// counterparts.
    /// </summary>
    public enum WipeDirection {
        VerticalReverse = 3,
        HorizontalReverse = 2,
        Horizontal = 1,
        Vertical = 0,
    }
}

/* Fades the input in through white. */
internal sealed class WhiteTransition : TransitionBase {
    public WhiteTransition() : base("Transition\\white.fxo") {
    }

    public sealed override void apply
    (CycleTarget target, CycleTarget input, ITransition.Parameter param) {
        if (param.progress >= 1.0d) {
            TransitionHelper.applyTransform(target.GetTargetTexture(), input.GetRefTexture(), param);
        } else {
            input.Cycle();
            drawEffect.setTechnique("White");
            // Progress goes to the shader unchanged; how white is mixed in is left to the "White"
            // technique.
            drawEffect.setFloat("progress", param.progress);
            this.DrawCycledWithEffect(input, true);
            TransitionHelper.applyTransform(target.GetTargetTexture(), input.GetTargetTexture(), param);
        }
    }
}

/* Cross-fades the input in, optionally blurring it. */
internal sealed class OverlapTransition : TransitionBase {
    /// <summary>
    /// Number of blur passes; 0 disables blurring entirely.
    /// </summary>
    private uint blurCount;
    /// <summary>
    /// X and Y offsets are in pixels and are turned into texture units per input size in
    /// BlurWithoutMask.
    /// </summary>
    private float xOffset;
    private float yOffset;

    public OverlapTransition(uint blurCount, float xOffset, float yOffset) : base("Transition\\overlap.fxo") {
        this.blurCount = blurCount;
        this.xOffset = xOffset;
        this.yOffset = yOffset;
    }

    public sealed override void apply(CycleTarget target, CycleTarget input, ITransition.Parameter param) {
        if (param.progress >= 1.0d) {
            TransitionHelper.applyTransform(target.GetTargetTexture(), input.GetRefTexture(), param);
        } else {
            input.Cycle();
            if (blurCount > 0) {
                var inputPixelCount = input.ActualWidth * input.ActualHeight;
                // Bit 2 of flags allows blurring a shrunken copy when input exceeds 640x480
                // pixels; without it, large inputs are blurred at full size.
                if ((param.flags & 2) != 0
 && inputPixelCount > 640 * 480) { // It's too slow to blur large area.
                    // The square root scales both sides equally, so the copy keeps the aspect
                    // ratio at about 640x480 area. For example, 1920x1080 gives a ratio of ≈0.3849
                    // and a 739x415 copy.
                    double ratio = Math.Sqrt(640 * 480 / (double)inputPixelCount);
                    // The small target is created and disposed within each call that takes this
                    // path.
                    using (CycleTarget small = new CycleTarget((int)(input.ActualWidth * ratio), (int)(input.ActualHeight * ratio))) {
                        Drawing.Draw(new DrawArg {
                            RenderingTarget = small.GetTargetTexture(),
                            Texture0 = input.GetTargetTexture(),
                            Vertex = GetTargetVertex(small),
                            TextureFilter = TextureFiltering.Linear,
                        });
                        BlurWithoutMask(small, param.progress);
                        // Stretches the blurred copy back over input's target texture with linear
                        // filtering, replacing its full-size contents.
                        Drawing.Draw(new DrawArg {
                            RenderingTarget = input.GetTargetTexture(),
                            Texture0 = small.GetTargetTexture(),
                            Vertex = GetTargetVertex(input),
                            TextureFilter = TextureFiltering.Linear,
                        });
                    }
                } else {
                    BlurWithoutMask(input, param.progress);
                }
            }
            drawEffect.setTechnique("Fade");
            // Bit 1 of flags forces full opacity; otherwise the image fades in with progress.
            drawEffect.setFloat("alpha", ((param.flags & 1) != 0) ? 1.0f : param.progress);
            this.DrawCycledWithEffect(input, true);
            TransitionHelper.applyTransform(target.GetTargetTexture(), input.GetTargetTexture(), param);
        }
    }
    /// <summary>Applies Blur effect on the Texture of the specified CycleTarget</summary>
    /// <param name="progress">progress of the blur effect [0, 1]</param>
    void BlurWithoutMask(CycleTarget input, float progress) {
        // Pixel offsets become texture units and shrink to 0 as progress approaches 1, e.g.
        // xOffset 4, width 640, progress 0.25 gives 4/640*0.75 = 0.0046875.
        var w = (float)(xOffset / input.ActualWidth
            * (1.0d - progress));
        var h = (float)(yOffset / input.ActualHeight
            * (1.0d - progress));
        drawEffect.setTechnique("Blur");
        // Pass i uses distance (i+1)*0.5, so the offsets grow by half a step per pass: 0.5w, 1.0w,
        // 1.5w and so on, each applied both ways as {-xd, -yd, xd, yd}.
        for (uint i = 0 ; i < blurCount ; ++i) {
            var distance = (float)((i + 1) * 0.5d);
            var xd = (float)(w * distance);
            var yd = (float)(h * distance);
            drawEffect.setFloatArray("blurParam",
                new float[] { -xd, -yd, xd, yd, });
            DrawCycledFlag(drawEffect, input, false);
        }
    }
} // class

/* Slides the input in from one side. */
internal sealed class MoveTransition : TransitionBase {
    private MoveDirection direction;
    private bool alphaBlend;

    public MoveTransition(MoveDirection direction, bool alphaBlend) : base("Transition\\move.fxo"){ this.direction = direction; this.alphaBlend = alphaBlend;
    }
    public sealed override void apply(CycleTarget target, CycleTarget input, ITransition.Parameter param) {
        // Progress 1 or above only copies; below it, input is drawn directly onto target with the
        // offset computed here.
        var p = param.progress;
        if (p >= 1.0d) {
            TransitionHelper.applyTransform(target.GetTargetTexture(), input.GetRefTexture(), param);
        } else {
            drawEffect.setTechnique("Move");
            drawEffect.setMatrix("transform", param.transform);
            var offsets = new float[2];
            {
                float delta;
                // With d = 1 - p, 1 - (2d - d*d) reduces to p*p (ease-in); the other branch gives
                // 2p - p*p (ease-out). At p = 0.5 a negative gradient yields 0.25, otherwise 0.75.
                if (param.progressGradient < 0) {
                    double d = 1.0d - p;
                    delta = (float)(1.0d - (d*2.0d - d*d));
                } else {
                    double d = p;
                    delta = (float)(d*2.0d - d*d);
                }
                // Each direction starts one full image away on its axis, positive for Top and
                // Right and negative for Bottom and Left, and reaches 0 as delta reaches 1. None
                // matches no case and leaves both offsets at 0.
                switch (direction) {
                case MoveDirection.Top:
                    offsets[0] = 0.0f;
                    offsets[1] = 1.0f - delta;
                    break;
                case MoveDirection.Bottom:
                    offsets[0] = 0.0f;
                    offsets[1] = delta - 1.0f;
                    break;
                case MoveDirection.Right:
                    offsets[0] = 1.0f - delta;
                    offsets[1] = 0.0f;
                    break;
                case MoveDirection.Left:
                    offsets[0] = delta - 1.0f;
                    offsets[1] = 0.0f;
                    break;
                }
            }
            drawEffect.setFloatArray("offset", offsets);
            // With alphaBlend set, the image fades in with raw progress, independent of the eased
            // delta.
            drawEffect.setFloat("alpha", this.alphaBlend ? p : 1.0f);

            Drawing.Draw(new DrawArg {
                RenderingTarget = target.GetTargetTexture(),
                Texture0 = input.GetRefTexture(),
                Vertex = RectVertexCache.GetRectVertex(target.ActualWidth, target.ActualHeight),
                Effect = this.drawEffect,
                TextureFilter = TextureFiltering.Linear
            });
        }
    }

    /// <summary>
    /// The numeric values are independent of WipeDirection's; None gives a zero offset.
    /// </summary>
    public enum MoveDirection {
        None = 0,
        Left = 4,
        Right = 3,
        Bottom = 2,
        Top = 1,
    }
} // class

/* Zooms the input in while fading it. */
internal sealed class ZoomTransition : TransitionBase {
    private readonly float startScale;

    public ZoomTransition(float startScale) : base("Transition\\zoom.fxo") {
        this.startScale = startScale;
    }

    public sealed override void apply(CycleTarget target, CycleTarget input, ITransition.Parameter param) {
        if (param.progress >= 1.0d) {
            TransitionHelper.applyTransform(target.GetTargetTexture(), input.GetRefTexture(), param);
        } else {
            drawEffect.setTechnique("Zoom");
            // Linear blend from startScale at progress 0 to 1 at progress 1, e.g. startScale 2 at
            // progress 0.25 gives 0.75*2 + 0.25 = 1.75.
            drawEffect.setFloat("zoomParam", (float)((1.0d - param.progress) * startScale + param.progress));
            drawEffect.setFloat("alpha", param.progress);
            drawEffect.setMatrix("transform", param.transform);
            Drawing.Draw(new DrawArg {
                RenderingTarget = target.GetTargetTexture(),
                Texture0 = input.GetRefTexture(),
                Vertex = RectVertexCache.GetRectVertex(target.ActualWidth, target.ActualHeight),
                Effect = this.drawEffect,
                TextureFilter = TextureFiltering.Linear
            });
        }
    }
} // class
