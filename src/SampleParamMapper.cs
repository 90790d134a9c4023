/*
 * Turns an audio sample index into a position on the parameter's timeline and reads the parameter
 * value at that position.
 */
using System;
using melvimex;

sealed class SampleParamMapper
{
    private readonly ParamDouble param;
    private readonly long offset;
    private readonly double adjust;

    internal SampleParamMapper(ParamDouble param, long start_offset, AudioPacket packet)
    {
        this.param = param;
        this.offset = start_offset;
        // This is the units per interleaved sample, with one second counted as 1e9 units. At 48000
        // Hz stereo it is 1e9 / 96000 ≈ 10416.7, so sample 96000 maps to offset + 1000000000.
        this.adjust = 1000000000.0 / (packet.samplesPerSec * packet.numChannels);
    }

    internal Func<int, double> SampleDelegate()
    {
        return InterpolatorImpl;
    }

    private double InterpolatorImpl(int sample)
    {
        // The product is truncated toward zero before start_offset is added.
        return param.GetValue((long)(adjust * sample) + offset);
    }
}
