/*
 * Abstract sound output: start, feed audio packets to and stop for a graph passed as object, and
 * report the AudioSetting it plays; Engine.initialize creates a DSSoundOut as the engine's module.
 */
namespace melvimex
{
    public abstract class SoundOutModule
    {
        public abstract void start(object graph);
        public abstract void soundOut(object graph, AudioPacket packet);
        public abstract void stop(object graph);
        public abstract AudioSetting getAudioSetting();
    }
}
