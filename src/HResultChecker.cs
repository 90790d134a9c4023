/*
 * Converts a negative HRESULT into an exception: out-of-memory and out-of-video-memory codes get
 * their own exception types, and any other failure becomes NormalError.
 */
using System;
using melvimex;

/// <summary>
/// Turns a failed HRESULT into the matching exception.
/// </summary>
internal class HResultChecker {
    public static void ThrowIfFailed(int hr, string message) {
        ThrowIfFailed(hr, message, null);
    }

    public static void ThrowIfFailed(int hr, string message, Exception inner) {
        if (hr < 0) {
            // The hex suffix is the code's two's-complement bit pattern, e.g. -2147024882 prints
            // as "8007000E", which then matches the first check below.
            message = string.Concat(message, "\nHRESULT = 0x" + hr.ToString("X"));
            if (hr == unchecked((int)0x8007000E)) { // E_OUTOFMEMORY
                throw new OutOfMemoryException(message, inner);
            }
            if (hr == unchecked((int)0x8876017C)) { // D3DERR_OUTOFVIDEOMEMORY
                throw new VRAMOutOfMemoryException(message, inner);
            }
            throw new NormalError(message, inner);
        }
        Debug.Assert(false);
    }
}
