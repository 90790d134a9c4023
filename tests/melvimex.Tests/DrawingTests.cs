/*
 * Tests of the drawing layer's helpers against the stub device. They cover capability queries over
 * the NativeCaps handed to DrawingCaps, GPU tier flags from vendor and device IDs, the order in
 * which DrawingResourceManager tells live resources about device loss and reset, and the start
 * count behind ScreenSaverBlock. Much of this is static state. The caps test therefore restores
 * the stub's caps in finally, and the screen saver test ends with every start matched by a stop.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using melvimex;
using Xunit;

public class DrawingTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the engine is started before every one of
    /// them.
    /// </summary>
    public DrawingTests()
    {
        TestEngine.Start();
    }

    /// <summary>
    /// Fills every field, including Caps3 and TextureCaps, which the stub's Drawing.initialize
    /// leaves at zero.
    /// </summary>
    static unsafe void SetCaps(uint dev, uint caps2, uint caps3, uint misc, uint texture, uint vs, uint ps)
    {
        var caps = new NativeCaps { DevCaps = dev, Caps2 = caps2, Caps3 = caps3, PrimitiveMiscCaps = misc, TextureCaps = texture, VertexShaderVersion = vs, PixelShaderVersion = ps };
        DrawingCaps.initialize(&caps);
    }

    [Fact]
    public void CapsQueriesReadTheCapsHandedIn()
    {
        try
        {
            Drawing.initialize(IntPtr.Zero);
            Assert.True(DrawingCaps.canBasicFunctions());
            Assert.True(DrawingCaps.canUseDynamicTexture());
            Assert.Equal(3.0f, DrawingCaps.getPixelShaderVersion());
            Assert.Equal(3.0f, DrawingCaps.getVertexShaderVersion());
            Assert.False(DrawingCaps.isSoftwareVertexProcessing());

            // After each SetCaps, the queries answer from the newest block only.
            SetCaps(0, 0, 0x200, 0x800, 0x2, 0xFFFE0300, 0xFFFF020A);
            Assert.False(DrawingCaps.canBasicFunctions());
            Assert.False(DrawingCaps.canUseDynamicTexture());
            Assert.True(DrawingCaps.isSoftwareGetRenderTarget());
            Assert.Equal(2.1f, DrawingCaps.getPixelShaderVersion(), 5);
            Assert.Equal(2.0f, DrawingCaps.getVertexShaderVersion());
            Assert.True(DrawingCaps.isSoftwareVertexProcessing());

            SetCaps(0x10000, 0, 0, 0x800, 0x102, 0xFFFD0300, 0);
            Assert.True(DrawingCaps.canBasicFunctions());
            Assert.True(DrawingCaps.isSoftwareVertexProcessing());
            Assert.Equal(0f, DrawingCaps.getPixelShaderVersion());

            // Called twice to show that a second uninitialize does not throw.
            DrawingCaps.unInitialize();
            DrawingCaps.unInitialize();
        }
        finally
        {
            // Puts back the stub's default caps, so later tests see the same capabilities
            // whichever assertion failed above.
            Drawing.initialize(IntPtr.Zero);
        }
    }

    [Fact]
    public void GPUTiersNarrowFromPoorToExtremePoor()
    {
        // gpuId joins the two IDs in decimal with a hyphen: 0x8086 is 32902 and 0x2582 is 9602.
        var intel = new DrawingGPUInfo { vendorId = 0x8086, deviceId = 0x2582 };
        Assert.Equal("32902-9602", intel.gpuId);
        // The tiers nest: an ID in the extreme tier is also in both wider ones. The last check
        // shows that an ID can be in none of them.
        Assert.True(intel.isExtremePoorGPU && intel.isMostPoorGPU && intel.isPoorGPU);
        var intel_hd = new DrawingGPUInfo { vendorId = 0x8086, deviceId = 0x0042 };
        Assert.False(intel_hd.isExtremePoorGPU || intel_hd.isMostPoorGPU);
        Assert.True(intel_hd.isPoorGPU);
        var radeon = new DrawingGPUInfo { vendorId = 0x1002, deviceId = 16694 };
        Assert.True(radeon.isMostPoorGPU && !radeon.isExtremePoorGPU);
        var other = new DrawingGPUInfo { vendorId = 0x5333, deviceId = 1 };
        Assert.True(other.isPoorGPU);
        Assert.False(other.isMostPoorGPU || other.isExtremePoorGPU);
        Assert.False(new DrawingGPUInfo { vendorId = 0x10DE, deviceId = 0xFFFF }.isPoorGPU);
    }

    class Recorder : DrawingResource
    {
        readonly string name;
        readonly List<string> log;
        public Recorder(string name, List<string> log) { this.name = name; this.log = log; }
        /// <summary>
        /// Logs isLost inside the loss callback, which shows that the manager sets the flag before
        /// telling resources.
        /// </summary>
        public override void onLostDevice() { log.Add(name + " lost " + DrawingResourceManager.isLost); }
        public override void onResetDevice() { log.Add(name + " reset"); }
    }

    [Fact]
    public void ResourceManagerTellsLiveResourcesNewestFirst()
    {
        var log = new List<string>();
        var older = new Recorder("older", log);
        var newer = new Recorder("newer", log);
        var gone = new Recorder("gone", log);
        // Disposed before the loss, so it must not appear in the log.
        gone.Dispose();

        DrawingResourceManager.onLostDevice();
        Assert.True(DrawingResourceManager.isLost);
        DrawingResourceManager.onResetDevice();
        Assert.False(DrawingResourceManager.isLost);
        // All loss calls come before any reset call, and each round goes newest first.
        Assert.Equal(new[] { "newer lost True", "older lost True", "newer reset", "older reset" }, log);
        // Keeps both recorders reachable until the log has been checked.
        GC.KeepAlive(older);
        GC.KeepAlive(newer);
    }

    /// <summary>
    /// Reads the private static fields timer and count by reflection, so renaming either field
    /// breaks this helper.
    /// </summary>
    static int TimerCount(out bool enabled)
    {
        Type type = typeof(ScreenSaverBlock);
        enabled = ((System.Timers.Timer)type.GetField("timer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Enabled;
        return (int)type.GetField("count", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    [Fact]
    public void ScreenSaverBlockRunsItsTimerWhileAnyStartIsOpen()
    {
        bool enabled;
        ScreenSaverBlock.start();
        ScreenSaverBlock.start();
        // Two starts give a count of 2. One stop leaves the timer running, and only the last stop
        // turns it off.
        Assert.Equal(2, TimerCount(out enabled));
        Assert.True(enabled);
        ScreenSaverBlock.stop();
        TimerCount(out enabled);
        Assert.True(enabled);
        ScreenSaverBlock.stop();
        Assert.Equal(0, TimerCount(out enabled));
        Assert.False(enabled);

        ModuleFunctions.keepAwake(null, null);
        Assert.Equal(3u, NativeMethods.SetThreadExecutionState(0));
    }
}
