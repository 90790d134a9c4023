using melvimex;
using Xunit;

public class MediaInfoTests
{
    [Fact]
    public void GetGCDByEuclidAndZeroForNoDivisor()
    {
        Assert.Equal(120, MediaInfo.GetGCD(1920, 1080));
        Assert.Equal(7, MediaInfo.GetGCD(7, 7));
        Assert.Equal(0, MediaInfo.GetGCD(0, 5));
    }
}
