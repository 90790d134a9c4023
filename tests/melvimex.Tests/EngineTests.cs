using System.Collections.Generic;
using melvimex;
using Xunit;

public class EngineTests
{
    [Fact]
    public unsafe void CorrectResolutionFitsTheBoxAndRoundsToFour()
    {
        int w, h;
        Assert.Equal(0.5, Engine.CorrectResolution(1920, 1080, InternalResolutionSetting.HALF, &w, &h));
        Assert.Equal((960, 540), (w, h));
        Engine.CorrectResolution(1920, 1080, InternalResolutionSetting.SAFE, &w, &h);
        Assert.Equal((512, 288), (w, h));
        Assert.Equal(1.0, Engine.CorrectResolution(640, 480, InternalResolutionSetting.SD, &w, &h));
        Assert.Equal((640, 480), (w, h));
        Engine.CorrectResolution(1366, 768, 0.5, &w, &h);
        Assert.Equal((680, 384), (w, h));
    }
}
