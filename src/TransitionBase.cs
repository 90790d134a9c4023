/*
 * RectVertexCache keeps one full-rectangle vertex per size in a static dictionary that
 * TransitionBase and TransitionHelper share. TransitionBase owns two DrawingEffects loaded from
 * the same file. It also offers draw helpers that cycle a CycleTarget and then draw its reference
 * texture into its target texture through a cached vertex of the target's actual size. Subclasses
 * implement apply, and Dispose releases both effects.
 */
using System;
using System.Collections.Generic;
using melvimex;

// サイズごとに矩形頂点をキャッシュします。
internal static class RectVertexCache
{
    /// <summary>
    /// The dictionary has no removal path, so each distinct size keeps its vertex for the life of
    /// the process.
    /// </summary>
    private static Dictionary<SizeKey, Vertex> cache = new Dictionary<SizeKey, Vertex>();

    internal static Vertex GetRectVertex(int width, int height)
    {
        // SizeKey holds only the two ints, so default struct equality makes equal sizes find the
        // same entry.
        SizeKey key = new SizeKey();
        key.Width = width;
        key.Height = height;

        Vertex vertex = null;
        if (cache.TryGetValue(key, out vertex)) return vertex;

        // On a miss the vertex is created in the Transition cache space. The cached instance is
        // then returned to every later caller with that size and is never disposed here.
        vertex = Drawing.CreateRectVertex(Drawing.CacheSpace.Transition, width, height, true);
        cache.Add(key, vertex);
        return vertex;
    }

    private struct SizeKey
    {
        public int Width;
        public int Height;
    }
}

// トランジション実装の基底クラスです。
internal abstract class TransitionBase : ITransition, IDisposable
{
    protected readonly DrawingEffect drawEffect;
    protected readonly DrawingEffect auxEffect;

    protected TransitionBase(string effect_file)
    {
        drawEffect = new DrawingEffect(effect_file);
        auxEffect = new DrawingEffect(effect_file);
    }

    public abstract void apply(CycleTarget target, CycleTarget input, ITransition.Parameter param);

    protected static void DrawCycled(DrawingEffect effect, CycleTarget target, Vertex vertex, TextureFiltering filtering)
    {
        // Cycle is called before the textures are fetched, so the draw reads GetRefTexture and
        // writes GetTargetTexture as they stand after cycling.
        target.Cycle();
        DrawArg arg = new DrawArg();
        arg.RenderingTarget = target.GetTargetTexture();
        arg.Texture0 = target.GetRefTexture();
        arg.Vertex = vertex;
        arg.Effect = effect;
        arg.TextureFilter = filtering;
        Drawing.Draw(arg);
    }

    protected static void DrawCycledFlag(DrawingEffect effect, CycleTarget target, bool point)
    {
        // Passing true selects point sampling and false selects linear.
        TextureFiltering filtering = point ? TextureFiltering.Point : TextureFiltering.Linear;
        DrawCycled(effect, target, RectVertexCache.GetRectVertex(target.ActualWidth, target.ActualHeight), filtering);
    }

    protected void DrawCycledWithEffect(CycleTarget target, bool point)
    {
        TextureFiltering filtering = point ? TextureFiltering.Point : TextureFiltering.Linear;
        DrawCycled(drawEffect, target, RectVertexCache.GetRectVertex(target.ActualWidth, target.ActualHeight), filtering);
    }

    protected void ApplyTransform(TargetTexture target, Texture input, ITransition.Parameter param)
    {
        TransitionHelper.applyTransform(target, input, param);
    }

    protected static Vertex GetTargetVertex(CycleTarget target)
    {
        return RectVertexCache.GetRectVertex(target.ActualWidth, target.ActualHeight);
    }

    public void NoOp()
    {
    }

    protected virtual void ReleaseResources(bool disposing)
    {
        if (disposing)
        {
            // The finally makes sure drawEffect is still disposed if disposing auxEffect throws.
            try
            {
                ((IDisposable)auxEffect).Dispose();
            }
            finally
            {
                ((IDisposable)drawEffect).Dispose();
            }
        }
    }

    public void Dispose()
    {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }
}
