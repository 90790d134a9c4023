using System;

namespace melvimex
{
    public class AudioPacket
    {
        public int samplesPerSec;
        public int numChannels;
        /// <summary>Samples per channel.</summary>
        public int sampleCount;
        /// <summary>Interleaved samples already handed on.</summary>
        public int soundedDataCount;
        public bool needReset;
        /// <summary>Interleaved samples, -1 to 1.</summary>
        public float[] data;

        /// <summary>
        /// Writes up to count interleaved samples from soundedDataCount on as 16-bit integers, no
        /// more than the packet still holds or capacity_bytes fits, and returns how many it wrote.
        /// </summary>
        public unsafe int soundData(void* dest, int capacity_bytes, int count, int bits)
        {
            int remaining = sampleCount * numChannels - soundedDataCount;
            int written = Math.Max(0, Math.Min(Math.Min(count, remaining), capacity_bytes / 2));
            short* output = (short*)dest;
            for (int i = 0; i < written; i++)
            {
                float sample = Math.Max(-1f, Math.Min(1f, data[soundedDataCount + i]));
                output[i] = (short)(sample * short.MaxValue);
            }
            soundedDataCount += written;
            return written;
        }
    }
}
