// Stand-in for the DirectSound output device: keeps the 16-bit samples it would have played.
using System.Collections.Generic;

namespace melvimex
{
    public class DSSoundOut : SoundOutModule
    {
        public static readonly List<short> Played = new List<short>();
        public static bool Playing;

        public override void start(object graph)
        {
            Playing = true;
        }

        public override unsafe void soundOut(object graph, AudioPacket packet)
        {
            lock (Played)
            {
                if (packet.needReset)
                {
                    Played.Clear();
                    return;
                }
                var samples = new short[packet.sampleCount * packet.numChannels];
                fixed (short* dest = samples)
                {
                    int count = packet.soundData(dest, samples.Length * 2, samples.Length, 16);
                    for (int i = 0; i < count; i++) Played.Add(samples[i]);
                }
            }
        }

        public override void stop(object graph)
        {
            Playing = false;
        }

        public override AudioSetting getAudioSetting()
        {
            AudioSetting setting = new AudioSetting();
            setting.samplesPerSec = Engine.SamplesPerSec;
            setting.bitPerSample = Engine.BitPerSample;
            setting.numChannels = Engine.NumChannels;
            return setting;
        }
    }
}
