/*
 * Checks the locking helpers, the mapping of HRESULT and sound errors to exceptions, the
 * per-object video counter, and how a parameter maps onto audio sample times. Monitor ownership is
 * probed from other threads, because a thread can always re-enter a monitor it already holds.
 */
using System;
using System.Threading;
using melvimex;
using Xunit;

public class HelperTests
{
    static bool TryEnterOnAnotherThread(object target)
    {
        bool entered = false;
        // Tries the monitor with no wait and releases it at once; true means no other thread held
        // it.
        var thread = new Thread(() => { entered = Monitor.TryEnter(target, 0); if (entered) Monitor.Exit(target); });
        thread.Start();
        thread.Join();
        return entered;
    }

    [Fact]
    public void ScopedLockTimesOutNestsAndReportsItsStatus()
    {
        var target = new object();
        using (var scoped = new ScopedLock(target))
        {
            Assert.True(scoped.HoldsLock());
            Assert.Equal("", scoped.LockStatus());
            // Acquiring again while the lock is already held succeeds.
            Assert.True(scoped.TryAcquireMs(0));
            scoped.AcquireWithTimeout(TimeSpan.Zero);
            // One Unlock is enough for another thread to take the monitor, so the repeated
            // acquisitions leave no extra holds.
            scoped.Unlock();
            Assert.Null(scoped.LockStatus());
            Assert.True(TryEnterOnAnotherThread(target));

            HoldOnAnotherThread(target, () =>
            {
                // While another thread holds the monitor, a timed acquire throws
                // ApplicationException "lock timeout" and a zero-wait try fails.
                Assert.Equal("lock timeout", Assert.Throws<ApplicationException>(() => scoped.AcquireWithTimeoutMs(10)).Message);
                Assert.False(scoped.TryAcquire(TimeSpan.Zero));
            });
            Assert.False(scoped.HoldsLock());
        }
        Assert.True(TryEnterOnAnotherThread(target));
    }

    /// <summary>
    /// Runs action while another thread owns target. The finally block releases and joins the
    /// holder, so the monitor is freed even when an assertion inside fails.
    /// </summary>
    static void HoldOnAnotherThread(object target, Action action)
    {
        using (var held = new ManualResetEvent(false))
        using (var release = new ManualResetEvent(false))
        {
            var holder = new Thread(() => { Monitor.Enter(target); held.Set(); release.WaitOne(); Monitor.Exit(target); });
            holder.Start();
            held.WaitOne();
            try
            {
                action();
            }
            finally
            {
                release.Set();
                holder.Join();
            }
        }
    }

    [Fact]
    public void MonitorLockHoldsTheMonitorUntilDisposed()
    {
        var target = new object();
        var monitor_lock = new MonitorLock(target);
        Assert.False(TryEnterOnAnotherThread(target));
        monitor_lock.Dispose();
        Assert.True(TryEnterOnAnotherThread(target));
    }

    [Fact]
    public void HResultCheckerThrowsByFamily()
    {
        var inner = new Exception("cause");
        // Each code maps to its exception family. The VRAM case keeps the inner exception, and
        // other codes become NormalError with the code appended as eight hex digits.
        Assert.Throws<OutOfMemoryException>(() => HResultChecker.ThrowIfFailed(unchecked((int)0x8007000E), "m"));
        Assert.Same(inner, Assert.Throws<VRAMOutOfMemoryException>(() => HResultChecker.ThrowIfFailed(unchecked((int)0x8876017C), "m", inner)).InnerException);
        NormalError error = Assert.Throws<NormalError>(() => HResultChecker.ThrowIfFailed(unchecked((int)0x80004005), "failed"));
        Assert.Equal("failed\nHRESULT = 0x80004005", error.Message);
    }

    [Fact]
    public void SoundOutErrorThrowerRethrowsAsCritical()
    {
        var cause = new InvalidOperationException("device gone");
        CriticalError error = Assert.Throws<CriticalError>(() => new SoundOutErrorThrower(cause).Throw(null));
        Assert.Same(cause, error.InnerException);
    }

    [Fact]
    public void PerformanceManagerCountsOtherCheckedInVideos()
    {
        object mine = new object(), other = new object();
        // The counts are static and shared, so the test works from a baseline. getVideoCount
        // leaves out the object asked about and counts each check-in of other objects, so two
        // check-ins of other add 2.
        int before = PerformanceManager.getVideoCount(mine);
        PerformanceManager.checkInVideo(mine);
        PerformanceManager.checkInVideo(other);
        PerformanceManager.checkInVideo(other);
        Assert.Equal(before + 2, PerformanceManager.getVideoCount(mine));
        PerformanceManager.checkOutVideo(other);
        Assert.Equal(before + 1, PerformanceManager.getVideoCount(mine));
        PerformanceManager.checkOutVideo(other);
        PerformanceManager.checkOutVideo(mine);
        Assert.Equal(before, PerformanceManager.getVideoCount(mine));
    }

    [Fact]
    public void SampleParamMapperReadsTheParamAtEachSamplesTime()
    {
        var volume = new ParamDouble("Volume", 1.0);
        // Key times are in 1e9 units per second, so the two keys are one second apart, starting at
        // time 1000.
        volume.SetValue(1000, 0.0);
        volume.SetValue(1000 + 1000000000L, 1.0);
        var packet = new AudioPacket { samplesPerSec = 48000, numChannels = 2 };
        Func<int, double> at_sample = new SampleParamMapper(volume, 1000, packet).SampleDelegate();
        // The argument indexes interleaved values. 48000 over 2 channels is 24000 samples, half a
        // second at 48000 Hz, halfway between the keys, so it gives 0.5; past the last key the
        // value stays 1.0.
        Assert.Equal(0.0, at_sample(0));
        Assert.Equal(0.5, at_sample(48000), 6);
        Assert.Equal(1.0, at_sample(96000));
        Assert.Equal(1.0, at_sample(200000));
    }
}
