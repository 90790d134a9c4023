/*
 * Lazily builds a single transition instance and hands out a Func that always returns that same
 * instance. Overlap and White each have a cache base class and a provider subclass. For Overlap,
 * the cache calls the provider's CreateTransition on first use. The White cache constructs its
 * transition itself, so the provider's CreateTransition yields a separate, uncached instance.
 */
using System;
using melvimex;

/* Caches one overlap transition and hands out a factory for it. */
internal class OverlapTransitionCache {

    private ITransition transition;

    internal Func<ITransition> GetTransitionFactory()
        { return new Func<ITransition>(GetTransition); }

    /// <summary>
    /// Works only when the object is an OverlapTransitionProvider; on any other instance the cast
    /// throws InvalidCastException. Every later call returns the first-built instance.
    /// </summary>
    private ITransition GetTransition()
        { return transition ?? (transition = ((OverlapTransitionProvider)this).CreateTransition()); }

} // OverlapTransitionCache

internal class OverlapTransitionProvider : OverlapTransitionCache {

    private int blurCount;
    private float xOffsetPixelInCanvasSize;
    private float yOffsetPixelInCanvasSize;

    public OverlapTransitionProvider(int blurCount, float xOffset, float yOffset) {
        this.blurCount = blurCount;
        this.xOffsetPixelInCanvasSize = xOffset;
        this.yOffsetPixelInCanvasSize = yOffset;
    }

    public ITransition CreateTransition() {
        // Each call builds a new instance; sharing happens only through GetTransitionFactory.
        return new OverlapTransition((uint)blurCount, xOffsetPixelInCanvasSize, yOffsetPixelInCanvasSize);
    }

} // OverlapTransitionProvider

/* Caches one white transition and hands out a factory for it. */
internal class WhiteTransitionCache {

    private ITransition transition;

    internal Func<ITransition> GetTransitionFactory()
        { return new Func<ITransition>(GetTransition); }

    private ITransition GetTransition()
        { return transition ?? (transition = new WhiteTransition()); }

} // WhiteTransitionCache

internal class WhiteTransitionProvider : WhiteTransitionCache {

    public ITransition CreateTransition() {
        // Returns a fresh instance each time, not the one held by WhiteTransitionCache.
        return new WhiteTransition();
    }

} // WhiteTransitionProvider
