using System;

namespace melvimex
{
    /// <summary>
    /// Two render targets of one size: one is drawn into while the other, the one drawn last, is
    /// read; Cycle swaps them.
    /// </summary>
    public class CycleTarget : IDisposable
    {
        private TargetTexture target, reference;

        public CycleTarget(int width, int height)
        {
            target = new TargetTexture(width, height, width, height, ColorFmt.A8R8G8B8);
            reference = new TargetTexture(width, height, width, height, ColorFmt.A8R8G8B8);
        }

        public void Cycle()
        {
            TargetTexture drawn = target;
            target = reference;
            reference = drawn;
        }

        public TargetTexture GetTargetTexture() { return target; }

        public TargetTexture GetRefTexture() { return reference; }

        public int ActualWidth { get { return target.actualWidth; } }

        public int ActualHeight { get { return target.actualHeight; } }

        public void Dispose()
        {
            target.Dispose();
            reference.Dispose();
        }
    }
}
