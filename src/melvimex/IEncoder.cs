/*
 * Two interfaces with the same encoding calls, one for an encoder in this process and one for a
 * remote one. A caller reads the wanted video colour format, calls begin with the output path,
 * source size, rate and audio layout, writes timestamped video surfaces and audio packets, then
 * calls end.
 */
namespace melvimex
{
    public interface IEncoder
    {
        ColorFmt getInputVideoColorFormat();
        void begin(string output_path, int src_width, int src_height, double src_fps, int src_num_channel, int src_freq);
        void writeVideo(SystemMemorySurface surface, long sample_time);
        int writeAudio(AudioPacket packet, int write_data_count, long time_stamp);
        void end();
    }

    /// <summary>An encoder in another process, handed in by the caller.</summary>
    public interface IRemoteEncoder
    {
        ColorFmt getInputVideoColorFormat();
        void begin(string output_path, int src_width, int src_height, double src_fps, int src_num_channel, int src_freq);
        void writeVideo(SystemMemorySurface surface, long sample_time);
        int writeAudio(AudioPacket packet, int write_data_count, long time_stamp);
        void end();
    }
}
