/*
 * Plain value holding an audio format: sample depth, channel count and samples per second, as
 * SoundOutModule reports it and elements receive it when building resources.
 */
namespace melvimex
{
    public struct AudioSetting
    {
        public int bitPerSample;
        public int numChannels;
        public int samplesPerSec;
    }
}
