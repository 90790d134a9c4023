/*
 * Exceptions the engine defines: NormalError and NotSupportedFileException take a message with or
 * without an inner exception, and CriticalError always wraps one. VRAMOutOfMemoryException derives
 * from OutOfMemoryException, so handlers for the base type also catch it.
 */
using System;

namespace melvimex
{
    public class NormalError : Exception
    {
        public NormalError(string message) : base(message) { }
        public NormalError(string message, Exception inner) : base(message, inner) { }
    }

    public class CriticalError : Exception
    {
        public CriticalError(string message, Exception inner) : base(message, inner) { }
    }

    public class VRAMOutOfMemoryException : OutOfMemoryException
    {
        public VRAMOutOfMemoryException(string message, Exception inner) : base(message, inner) { }
    }

    public class NotSupportedFileException : Exception
    {
        public NotSupportedFileException(string message) : base(message) { }
        public NotSupportedFileException(string message, Exception inner) : base(message, inner) { }
    }
}
