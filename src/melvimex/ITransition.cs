/*
 * A transition draws from an input target into a target, guided by progress, flags, a transform
 * array and a progress gradient.
 */
namespace melvimex
{
    public interface ITransition
    {
        void apply(CycleTarget target, CycleTarget input, Parameter p);

        public class Parameter
        {
            public float progress;
            public int flags;
            public float[] transform;
            public float progressGradient;
        }
    }
}
