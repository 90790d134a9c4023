/*
 * Checks MediaInfo's derived values, its text and XML output, and TimeFormat's truncation, using a
 * 1440x1080 movie with a 16:9 display aspect.
 */
using System.IO;
using System.Xml.Linq;
using melvimex;
using Xunit;

public class MediaInfoTests
{
    static MediaInfo Movie()
    {
        // Duration and OneFrameTime are in 1e9 units per second: 83.456 s at 33366667 per frame.
        return new MediaInfo { FilePath = "clip.MTS", HasVisual = true, Width = 1440, Height = 1080, AspectRatioX = 16, AspectRatioY = 9, Duration = 83456000000, OneFrameTime = 33366667 };
    }

    [Fact]
    public void GetGCDByEuclidAndZeroForNoDivisor()
    {
        // Euclid's steps are 1920 mod 1080 = 840, 1080 mod 840 = 240, 840 mod 240 = 120, then 0,
        // giving 120. A zero argument gives 0.
        Assert.Equal(120, MediaInfo.GetGCD(1920, 1080));
        Assert.Equal(7, MediaInfo.GetGCD(7, 7));
        Assert.Equal(0, MediaInfo.GetGCD(0, 5));
    }

    [Fact]
    public void DerivedValuesComeFromFrameTimeSizeAndAspect()
    {
        MediaInfo movie = Movie();
        // 1e9/33366667 is about 29.97 fps, and 83456000000/33366667 is about 2501.2, truncated to
        // 2501. The display width is 1080 × 16/9 = 1920, so the pixels aren't square.
        Assert.Equal(29.97, movie.FrameRate, 2);
        Assert.Equal(2501, movie.FrameCount);
        Assert.Equal(1920, movie.DispWidth);
        Assert.True(movie.IsNonSquarePixel);
        Assert.False(movie.Is60Por50P);
        // 20000000 per frame is 50 fps, which counts only at height 1080; at 720 it does not.
        movie.OneFrameTime = 20000000;
        Assert.True(movie.Is60Por50P);
        movie.Height = 720;
        Assert.False(movie.Is60Por50P);
        var still = new MediaInfo { Width = 640, Height = 480 };
        // With no frame time, rate and count are 0, and with no aspect the display width equals
        // the width.
        Assert.Equal(0, still.FrameRate);
        Assert.Equal(0, still.FrameCount);
        Assert.Equal(640, still.DispWidth);
        Assert.False(still.IsNonSquarePixel);
    }

    [Fact]
    public void ToStringShowsSizeForStillsAndTimingForMovies()
    {
        // 83.456 s is shown truncated as 1:23.45. A proxy reports its OriginalWidth and
        // OriginalHeight, and without a visual only the duration line appears.
        Assert.Equal("Width:1440  Height:1080\nDuration:1:23.45    Frame rate:29.97", Movie().ToString());
        var proxy = new MediaInfo { FilePath = "photo.JPG", HasVisual = true, IsProxy = true, Width = 480, Height = 270, OriginalWidth = 1920, OriginalHeight = 1080 };
        Assert.Equal("Width:1920  Height:1080", proxy.ToString());
        Assert.Equal("Duration:0:05.00", new MediaInfo { Duration = 5000000000 }.ToString());
    }

    [Fact]
    public void TimeFormatTruncatesToTheDigitAndShowsHours()
    {
        // 83.999999999 s is truncated at each digit and never rounds up to 1:24. The last flag
        // adds the hour field, which appears anyway once the time reaches an hour: 3723 s is
        // 1:02:03.
        Assert.Equal("1:23", TimeFormat.toShortTimeString(83999999999, TimeFormat.DISPLAYDIGIT.SECOND, false));
        Assert.Equal("1:23.9", TimeFormat.toShortTimeString(83999999999, TimeFormat.DISPLAYDIGIT.TENTHS_OF_SECOND, false));
        Assert.Equal("0:01:23.99", TimeFormat.toShortTimeString(83999999999, TimeFormat.DISPLAYDIGIT.HUNDREDTHS_OF_SECOND, true));
        Assert.Equal("1:02:03", TimeFormat.toShortTimeString(3723000000000, TimeFormat.DISPLAYDIGIT.SECOND, false));
    }

    [Fact]
    public void SaveWritesTheMediaInfoNode()
    {
        string path = Path.GetTempFileName();
        using (var writer = new ProjectWriter(path))
        {
            Movie().save(writer);
        }
        XElement node = XDocument.Load(path).Root;
        Assert.Equal("MediaInfo", node.Name);
        Assert.Equal("clip.MTS", (string)node.Attribute("FilePath"));
        Assert.Equal("1440", (string)node.Attribute("Width"));
        // Booleans are written as "True", by .NET's ToString.
        Assert.Equal("True", (string)node.Attribute("HasVisual"));
        Assert.Equal("33366667", (string)node.Attribute("OneFrameTime"));
        File.Delete(path);
    }
}
