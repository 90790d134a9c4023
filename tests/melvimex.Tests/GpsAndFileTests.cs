/*
 * Builds a byte stream of position blocks and checks that AVCParser keeps only blocks with valid
 * references, reports progress and stops when cancelled. It then checks the Rational and
 * GPSRational readers and how FileOperator.Copy handles progress, cancelling and failure. Each
 * block is the fixed signature followed by an escaped body of five-byte tag entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using melvimex;
using Xunit;

public class GpsAndFileTests
{
    static readonly byte[] signature = { 0x17, 0xEE, 0x8C, 0x60, 0xF8, 0x4D, 0x11, 0xD9, 0x8C, 0xD6, 0x08, 0x00, 0x20, 0x0C, 0x9A, 0x66, (byte)'M', (byte)'D', (byte)'P', (byte)'M' };

    /// <summary>
    /// The entry is the tag, then the numerator and denominator as big-endian 16-bit values, so
    /// Entry(0xB4, 3600, 100) gives B4 0E 10 00 64.
    /// </summary>
    static byte[] Entry(int tag, int num, int denom)
    {
        return new[] { (byte)tag, (byte)(num >> 8), (byte)num, (byte)(denom >> 8), (byte)denom };
    }

    static byte[] Ref(int tag, char c)
    {
        return new[] { (byte)tag, (byte)c, (byte)0, (byte)0, (byte)0 };
    }

    /// <summary>An MDPM block: latitude 35°30'36", longitude 139°45'0" with the references given.</summary>
    static byte[] Block(char lat_ref, char lon_ref, int maker)
    {
        // The seconds entry, 3600/100 = 36, makes the latitude 35 + 30/60 + 36/3600 = 35.51, and
        // the altitude entry is 12/2 = 6.
        var entries = new List<byte[]> {
            Ref(0xB1, lat_ref), Entry(0xB2, 35, 1), Entry(0xB3, 30, 1), Entry(0xB4, 3600, 100),
            Ref(0xB5, lon_ref), Entry(0xB6, 139, 1), Entry(0xB7, 45, 1), Entry(0xB8, 0, 1),
            Entry(0xBA, 12, 2), Entry(0xE0, maker, 0) };
        byte[] body = new[] { (byte)entries.Count }.Concat(entries.SelectMany(e => e)).ToArray();
        // 00 00 03 stands for 00 00 in the stream.
        var escaped = new List<byte>();
        int zeros = 0;
        foreach (byte b in body)
        {
            // After two zero bytes, a byte from 0 to 3 gets a 3 inserted first, so a Ref's
            // trailing 00 00 00 becomes 00 00 03 00.
            if (zeros == 2 && b <= 3) { escaped.Add(3); zeros = 0; }
            escaped.Add(b);
            zeros = b == 0 ? zeros + 1 : 0;
        }
        return signature.Concat(escaped).ToArray();
    }

    static string GpsFile()
    {
        string path = Path.GetTempFileName();
        var bytes = new List<byte>(new byte[100]);
        bytes.AddRange(Block('N', 'E', 0x0103));
        bytes.AddRange(Block('X', 'E', 0x0999));
        // The padding makes the third block start 30 bytes before offset 65536, so it crosses that
        // boundary. The block before it has the invalid latitude reference 'X'.
        bytes.AddRange(new byte[65536 - bytes.Count - 30]);
        bytes.AddRange(Block('S', 'W', 0x0104));
        bytes.AddRange(new byte[70000]);
        File.WriteAllBytes(path, bytes.ToArray());
        return path;
    }

    [Fact]
    public void ParseGathersTheFixesWithValidReferences()
    {
        string path = GpsFile();
        var parser = new AVCParser(path);
        var progress = new List<double>();
        parser.OnParsed += (sender, fraction) => progress.Add(fraction);
        parser.Parse();

        Assert.Equal(new[] { "N E", "S W" }, parser.Coordinates.Select(c => (char)c.GPSLatitudeRef[0] + " " + (char)c.GPSLongitudeRef[0]));
        GPSInfo fix = parser.Coordinates[1];
        Assert.Equal(35.51, fix.GPSLatitude.ToDouble(), 9);
        Assert.Equal(139.75, fix.GPSLongitude.ToDouble(), 9);
        Assert.Equal(6.0, fix.GPSAltitude.ToDouble());
        Assert.Equal(0x0104, parser.MakerID);
        Assert.Equal(3, progress.Count);
        Assert.True(progress[0] < progress[1] && progress[2] == 1.0);

        var cancelled = new AVCParser(path);
        // Cancelling at the first progress report leaves one coordinate but MakerID 0x0999. By
        // then the X block had been read and its maker kept, though its position was dropped.
        cancelled.OnParsed += (sender, fraction) => sender.Cancel();
        cancelled.Parse();
        Assert.Single(cancelled.Coordinates);
        Assert.Equal(0x0999, cancelled.MakerID);
        File.Delete(path);
    }

    [Fact]
    public void RationalsReadEveryForm()
    {
        // The ulong form keeps the denominator in the high 32 bits, here 1 over 2. The byte form
        // is a little-endian numerator followed by the denominator.
        Assert.Equal(0.5, new Rational((2UL << 32) | 1).ToDouble());
        Assert.Equal(0.25, new Rational(new byte[] { 1, 0, 0, 0, 4, 0, 0, 0 }).ToDouble());
        Assert.Equal(0.75, new Rational(3, 4).ToDouble());
        // The short 40000 wraps to -25536 but reads back as 40000, so it is taken as unsigned.
        Assert.Equal(40000.0, new Rational(unchecked((short)40000), 1).ToDouble());

        var from_ulongs = new GPSRational(new[] { (1UL << 32) | 35, (1UL << 32) | 30, (10UL << 32) | 360 });
        Assert.Equal(35.51, from_ulongs.ToDouble(), 9);
        Assert.Equal("35:30:36", from_ulongs.ToString(":"));
        Assert.Equal("35° 30' 36\"", from_ulongs.ToString());
        byte[] bytes = new uint[] { 35, 1, 30, 1, 36, 1 }.SelectMany(BitConverter.GetBytes).ToArray();
        Assert.Equal(35.51, new GPSRational(bytes).ToDouble(), 9);
    }

    [Fact]
    public void CopyReportsProgressAndFailsCleanly()
    {
        string source = Path.GetTempFileName(), destination = source + ".copy";
        // The file is 2.5 MiB of a repeating byte ramp, so the reports 0.4 and 0.8 match 1 MiB and
        // 2 MiB copied.
        byte[] data = Enumerable.Range(0, 2621440).Select(i => (byte)i).ToArray();
        File.WriteAllBytes(source, data);
        var copier = new FileOperator();
        var progress = new List<double>();
        copier.OnUpdateProgress += (sender, fraction) => progress.Add(fraction);
        copier.Copy(source, destination);
        Assert.Equal(new[] { 0.4, 0.8, 1.0 }, progress);
        Assert.Equal(data, File.ReadAllBytes(destination));

        var cancelled = new FileOperator();
        cancelled.OnUpdateProgress += (sender, fraction) => sender.Cancel();
        // Cancelling throws and removes the destination, including the copy made just before.
        Assert.Throws<FileOperateException>(() => cancelled.Copy(source, destination));
        Assert.False(File.Exists(destination));

        FileOperateException error = Assert.Throws<FileOperateException>(() => copier.Copy(source + ".missing", destination));
        Assert.IsType<FileNotFoundException>(error.InnerException);
        File.Delete(source);
    }
}
