/*
 * Preset animations map a progress value to a centre and a scale; each factory class hands out a
 * Func that makes a fresh animation object. Ken Burns reads its start and end values and
 * interpolation from the configuration. Move takes its start and direction from the factory's
 * constructor and its speed from the configuration.
 */
using System;

namespace melvimex
{
    public interface IPresetAnimation
    {
        void getTransform(PresetAnimationConfiguration config, double progress, out double center_x, out double center_y, out double scale);
    }

    public class KenBurnsPresetFactory
    {
        public Func<IPresetAnimation> getFactory()
        {
            return () => new KenBurnsAnimation();
        }

        /// <summary>
        /// Centre and scale go from the configuration's start values to its end values, linearly
        /// or along smoothstep.
        /// </summary>
        class KenBurnsAnimation : IPresetAnimation
        {
            public void getTransform(PresetAnimationConfiguration config, double progress, out double center_x, out double center_y, out double scale)
            {
                double t = progress;
                if (config.kenBurnsInterpolation == KenBurnsInterpolation.Smooth)
                {
                    // Smoothstep 3t² − 2t³: t 0.5 stays 0.5 and t 0.25 becomes 0.15625, so motion
                    // eases in and out; t outside 0 to 1 is not clamped.
                    t = 3 * t * t - 2 * t * t * t;
                }
                // Example: centre X from 0.2 to 0.6 at t 0.5 gives 0.4.
                center_x = config.kenBurnsCenterStartX + (config.kenBurnsCenterEndX - config.kenBurnsCenterStartX) * t;
                center_y = config.kenBurnsCenterStartY + (config.kenBurnsCenterEndY - config.kenBurnsCenterStartY) * t;
                scale = config.kenBurnsScaleStart + (config.kenBurnsScaleEnd - config.kenBurnsScaleStart) * t;
            }
        }
    }

    public class MovePresetFactory
    {
        /// <summary>
        /// Integers, so start and direction move the centre in whole units.
        /// </summary>
        private readonly int start_x, start_y, dir_x, dir_y;

        public MovePresetFactory(int start_x, int start_y, int dir_x, int dir_y)
        {
            this.start_x = start_x;
            this.start_y = start_y;
            this.dir_x = dir_x;
            this.dir_y = dir_y;
        }

        public Func<IPresetAnimation> getFactory()
        {
            // Each animation holds the factory itself and reads its start and direction on every
            // call.
            return () => new MoveAnimation(this);
        }

        /// <summary>The centre moves from 0.5 + start along dir at moveSpeed; the scale stays 1.</summary>
        class MoveAnimation : IPresetAnimation
        {
            private readonly MovePresetFactory preset;

            public MoveAnimation(MovePresetFactory preset)
            {
                this.preset = preset;
            }

            public void getTransform(PresetAnimationConfiguration config, double progress, out double center_x, out double center_y, out double scale)
            {
                // Example: start 0, dir 1, moveSpeed 0.4, progress 0.5 give centre x 0.5 + 0.2 =
                // 0.7.
                center_x = 0.5 + preset.start_x + preset.dir_x * config.moveSpeed * progress;
                center_y = 0.5 + preset.start_y + preset.dir_y * config.moveSpeed * progress;
                scale = 1;
            }
        }
    }
}
