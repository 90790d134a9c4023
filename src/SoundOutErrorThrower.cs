using System;
using melvimex;

/// <summary>
/// Rethrows an error raised in the sound output as a critical error.
/// </summary>
internal sealed class SoundOutErrorThrower {
    private Exception error;

    public SoundOutErrorThrower(Exception error) {
        this.error = error;
    }

    public object Throw(object state) {
        // The original error is kept as the inner exception.
        throw new CriticalError("Error in DSSoundOut", error);
    }
} // class SoundOutErrorThrower
