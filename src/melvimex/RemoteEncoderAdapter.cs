/*
 * Exposes an IRemoteEncoder through the IEncoder interface by forwarding every call, with the same
 * arguments and return value, to the wrapped instance. It adds no state or checks of its own, so
 * any ordering rule between begin, the write calls and end comes from the remote encoder.
 */
namespace melvimex
{
    // IRemoteEncoderへ呼び出しを委譲するIEncoderです
    public sealed class RemoteEncoderAdapter : IEncoder
    {
        private IRemoteEncoder encoder_;

        /// <summary>
        /// A null argument is stored as given, and the first forwarded call then fails with
        /// NullReferenceException.
        /// </summary>
        public RemoteEncoderAdapter(IRemoteEncoder remote_encoder)
        {
            encoder_ = remote_encoder;
        }

        public ColorFmt getInputVideoColorFormat()
        {
            return encoder_.getInputVideoColorFormat();
        }

        public void begin(string output_path, int src_width, int src_height, double src_fps, int src_num_channel, int src_freq)
        {
            encoder_.begin(output_path, src_width, src_height, src_fps, src_num_channel, src_freq);
        }

        public void writeVideo(SystemMemorySurface surface, long sample_time)
        {
            encoder_.writeVideo(surface, sample_time);
        }

        public int writeAudio(AudioPacket packet, int write_data_count, long time_stamp)
        {
            return encoder_.writeAudio(packet, write_data_count, time_stamp);
        }

        public void end()
        {
            encoder_.end();
        }
    }
}
