/*
 * Checks MCH264SmartRendering with the encoder it supplies. Encoded segments and copied frame
 * ranges must land in the output in order, progress and cancelling work per frame, failures close
 * the file and surface as Error, and audio goes out as 16-bit samples to a ".pcm" file.
 * NativeBuffer sizing and RemoteEncoderAdapter forwarding are checked too. Frames reads each
 * output back so tests can compare frame sizes and first bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using melvimex;
using Xunit;

public class SmartRenderingTests
{
    /// <summary>The frames of a stand-in output: width, height and first byte of each.</summary>
    static List<(int, int, byte)> Frames(string path)
    {
        // Each record holds an int32 width, an int32 height, a fixed uint32 tag, an int32 length
        // and that many bytes. A 16x8 frame needs 16*8*3/2 = 192 bytes.
        var frames = new List<(int, int, byte)>();
        using (var reader = new BinaryReader(File.OpenRead(path)))
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                int width = reader.ReadInt32(), height = reader.ReadInt32();
                Assert.Equal(0x32315659u, reader.ReadUInt32());
                byte[] bytes = reader.ReadBytes(reader.ReadInt32());
                Assert.Equal(width * height * 3 / 2, bytes.Length);
                frames.Add((width, height, bytes[0]));
            }
        }
        return frames;
    }

    /// <summary>
    /// Frame i is filled with byte i+1 and stamped at i × 33366667, so a frame's first byte tells
    /// which one was copied. The callback also requires YV12 input and expects writeAudio to report
    /// all 100 values.
    /// </summary>
    static MCH264SmartRendering.EncodeSegment Encode(int count, int width, int height)
    {
        return new MCH264SmartRendering.EncodeSegment
        {
            EncodeCallback = encoder =>
            {
                Assert.Equal(ColorFmt.YV12, encoder.getInputVideoColorFormat());
                encoder.begin("ignored", width, height, 30, 2, 48000);
                for (int i = 0; i < count; i++)
                {
                    var pixels = Enumerable.Repeat((byte)(i + 1), width * height * 3 / 2).ToArray();
                    encoder.writeVideo(new SystemMemorySurface(width, height, pixels), i * 33366667L);
                }
                Assert.Equal(100, encoder.writeAudio(new AudioPacket(), 100, 0));
                encoder.end();
            }
        };
    }

    [Fact]
    public void EncodedFramesAndSmartCopiedFramesReachTheOutput()
    {
        string source = TestEngine.TempPath("source.mts"), output = TestEngine.TempPath("output.mts");
        using (var file = new MCH264SmartRendering.SmartRenderingFile(source))
        {
            file.render(new MCH264SmartRendering.Segment[] { Encode(4, 16, 8) });
        }
        Assert.Equal(new[] { (16, 8, (byte)1), (16, 8, (byte)2), (16, 8, (byte)3), (16, 8, (byte)4) }, Frames(source));

        var progress = new List<double>();
        // StartFrame and EndFrame are inclusive, so 1 to 2 copies the frames with bytes 2 and 3,
        // followed by the new 32x16 frame. Progress is reported once per copied frame: 0.5, then
        // 1.0.
        var copy = new MCH264SmartRendering.SmartRenderSegment { MovieFile = source, StartFrame = 1, EndFrame = 2, OnProgress = progress.Add, IsCancelled = () => false };
        using (var file = new MCH264SmartRendering.SmartRenderingFile(output))
        {
            file.render(new MCH264SmartRendering.Segment[] { copy, Encode(1, 32, 16) });
        }
        Assert.Equal(new[] { (16, 8, (byte)2), (16, 8, (byte)3), (32, 16, (byte)1) }, Frames(output));
        Assert.Equal(new[] { 0.5, 1.0 }, progress);

        copy.StartFrame = 0;
        copy.EndFrame = 3;
        // The progress list already holds two entries, so two more frames pass before IsCancelled
        // turns true. render returns without throwing, and the rewritten output holds only those
        // two frames.
        copy.IsCancelled = () => progress.Count >= 4;
        using (var file = new MCH264SmartRendering.SmartRenderingFile(output))
        {
            file.render(new[] { copy });
        }
        Assert.Equal(2, Frames(output).Count);
        File.Delete(source);
        File.Delete(output);
    }

    [Fact]
    public void AFailingSegmentCleansUpAndReachesTheCaller()
    {
        string output = TestEngine.TempPath("failed.mts");
        var missing = new MCH264SmartRendering.SmartRenderSegment { MovieFile = TestEngine.TempPath("missing.mts"), StartFrame = 0, EndFrame = 1 };
        var file = new MCH264SmartRendering.SmartRenderingFile(output);
        // The encoded frame is written before the missing source fails. The file then drops its
        // handle itself, Dispose still works, and the written frame remains.
        Assert.Throws<MCH264SmartRendering.Error>(() => file.render(new MCH264SmartRendering.Segment[] { Encode(1, 16, 8), missing }));
        unsafe { Assert.True(file.GetHandle() == null); }
        file.Dispose();
        Assert.Single(Frames(output));
        // A source that exists but isn't a movie fails the same way.
        File.WriteAllText(missing.MovieFile, "not a movie");
        Assert.Throws<MCH264SmartRendering.Error>(() => new MCH264SmartRendering.SmartRenderingFile(output).render(new[] { missing }));
        File.Delete(missing.MovieFile);
        File.Delete(output);
    }

    [Fact]
    public void AudioOutputSendsTheSamplesThePacketStillHolds()
    {
        string output = TestEngine.TempPath("audio.mts");
        var packet = new AudioPacket { samplesPerSec = 48000, numChannels = 2, sampleCount = 3, data = new[] { 0f, 0.5f, -0.5f, 1f, -1f, 0.25f } };
        // An earlier render leaves a sample in the ".pcm" file. The check below finds only the new
        // samples, so a new render replaces the file.
        using (var earlier = new MCH264SmartRendering.SmartRenderingFile(output))
            earlier.renderAudio(encoder => { encoder.begin(output, 0, 0, 0, 2, 48000); encoder.writeAudio(new AudioPacket { numChannels = 2, sampleCount = 1, data = new[] { 1f, 1f } }, 2, 0); });
        using (var file = new MCH264SmartRendering.SmartRenderingFile(output))
        {
            file.renderAudio(encoder =>
            {
                encoder.begin(output, 0, 0, 0, 2, 48000);
                // The packet remembers what it has sent. Of six values, a request for 4 sends 4,
                // the next sends the last 2, and then 0.
                Assert.Equal(4, encoder.writeAudio(packet, 4, 0));
                Assert.Equal(2, encoder.writeAudio(packet, 4, 0));
                Assert.Equal(0, encoder.writeAudio(packet, 4, 0));
                encoder.end();
            });
        }
        byte[] pcm = File.ReadAllBytes(output + ".pcm");
        short[] samples = Enumerable.Range(0, pcm.Length / 2).Select(i => BitConverter.ToInt16(pcm, i * 2)).ToArray();
        // Values are scaled by 32767 and truncated, so 0.5 gives 16383 and 0.25 gives 8191.
        Assert.Equal(new short[] { 0, 16383, -16383, 32767, -32767, 8191 }, samples);
        File.Delete(output);
        File.Delete(output + ".pcm");
    }

    [Fact]
    public unsafe void NativeBufferSizeFollowsResizeAndEmptyDataIsRefused()
    {
        NativeBuffer* buffer = NativeBufferAccessor.Create();
        // A new buffer is empty, and asking for its data throws ArgumentException.
        Assert.Equal(0u, NativeBufferAccessor.Size(buffer));
        Assert.Throws<ArgumentException>(() => { NativeBufferAccessor.Data(buffer); });
        // Resizing grows the buffer to 4096 bytes filled with 0x7F. DestroyBuffer is called before
        // Free.
        NativeMethods.ResizeBuffer(buffer, 4096, 0x7F);
        Assert.Equal(4096u, NativeBufferAccessor.Size(buffer));
        Assert.Equal(0x7F, NativeBufferAccessor.Data(buffer)[4095]);
        NativeMethods.DestroyBuffer(buffer);
        NativeMethods.Free(buffer);
    }

    /// <summary>
    /// Records each call with its key argument so the order can be checked.
    /// </summary>
    class RemoteEncoder : IRemoteEncoder
    {
        public readonly List<string> Calls = new List<string>();
        public ColorFmt getInputVideoColorFormat() { Calls.Add("format"); return ColorFmt.A8R8G8B8; }
        public void begin(string output_path, int src_width, int src_height, double src_fps, int src_num_channel, int src_freq) { Calls.Add("begin " + output_path + " " + src_width); }
        public void writeVideo(SystemMemorySurface surface, long sample_time) { Calls.Add("video " + sample_time); }
        public int writeAudio(AudioPacket packet, int write_data_count, long time_stamp) { Calls.Add("audio " + write_data_count); return 7; }
        public void end() { Calls.Add("end"); }
    }

    [Fact]
    public void RemoteEncoderAdapterHandsOnEveryCall()
    {
        var remote = new RemoteEncoder();
        IEncoder encoder = new RemoteEncoderAdapter(remote);
        Assert.Equal(ColorFmt.A8R8G8B8, encoder.getInputVideoColorFormat());
        encoder.begin("out.wmv", 640, 480, 30, 2, 44100);
        encoder.writeVideo(new SystemMemorySurface(1, 1, new byte[4]), 5);
        // The adapter returns the remote's 7, not the requested 9, and passes every call through
        // in order.
        Assert.Equal(7, encoder.writeAudio(new AudioPacket(), 9, 0));
        encoder.end();
        Assert.Equal(new[] { "format", "begin out.wmv 640", "video 5", "audio 9", "end" }, remote.Calls);
    }
}
