/*
 * Small enums shared across the engine: preview resolution choices for CorrectResolution, pixel
 * formats, texture filtering, stream types, effect category keys, the particle resource state, Ken
 * Burns interpolation and ink stroke modes.
 */
namespace melvimex
{
    public enum InternalResolutionSetting { HALF, SD, SAFE, FULL }

    public enum ColorFmt { A8R8G8B8, YV12 }

    public enum TextureFiltering { Point, Linear }

    public enum VideoStreamType { Unknown }

    public enum AudioStreamType { Unknown }

    public enum EffectElementCategoryKey { Pen, Tuning, Effect }

    /// <summary>
    /// Standby means no instance resource; CustomParticleEffectElement moves to ready when it
    /// builds one.
    /// </summary>
    public enum ParticleEffectState { standby, ready }

    public enum KenBurnsInterpolation { Linear, Smooth }

    public enum DigitalInkEditingMode { Ink }

    public enum StrokeStyleMode { Normal }

    public enum StrokeMotionShakeMode { None }

    public enum StrokeMovementShakeMode { None }

    public enum StrokeColorShakeMode { None }

    public enum StrokeBlinkShakeMode { None }
}
