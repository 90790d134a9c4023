/*
 * ScopedLock wraps Monitor around a target object. The constructor enters it and waits without
 * limit, and a locked flag makes repeated acquire calls do nothing while the lock is held. Unlock
 * and Dispose exit only when the flag is set. LockStatus reports the flag through the two shared
 * strings in LockStatusText.
 */
using System;
using System.Threading;

// ロック状態を表す文字列
internal struct LockStatusText
{
    public static string lockedText = string.Empty;
    /// <summary>
    /// The unlocked text starts as null, while the locked text starts empty, so LockStatus returns
    /// null when the lock is not held unless these are reassigned.
    /// </summary>
    public static string unlockedText = null;
}

/*
 * シンプルなMonitorロックアダプター。
 * ネストの解除忘れなどがないように使う。
 * 取得できなかった場合は"lock timeout"例外を起こす。
 */
internal class ScopedLock : IDisposable
{
    private object target;
    private bool locked;

    public ScopedLock(object target)
    {
        this.target = target;
        locked = false;
        // Acquire passes Timeout.Infinite, so construction returns only once the lock is held.
        Acquire();
    }

    public bool HoldsLock()
    {
        return locked;
    }

    public string LockStatus()
    {
        if (locked) return LockStatusText.lockedText;
        else return LockStatusText.unlockedText;
    }

    public void AcquireWithTimeout(TimeSpan timeout)
    {
        // Calling again while holding does nothing, so the monitor is entered at most once per
        // hold and a single Exit balances it.
        if (!locked)
        {
            if (!Monitor.TryEnter(target, timeout))
            {
                throw new ApplicationException("lock timeout");
            }
            locked = true;
        }
    }

    public void Acquire()
    {
        AcquireWithTimeoutMs(Timeout.Infinite);
    }

    public void AcquireWithTimeoutMs(int timeout)
    {
        if (!locked)
        {
            if (!Monitor.TryEnter(target, timeout))
            {
                throw new ApplicationException("lock timeout");
            }
            locked = true;
        }
    }

    public bool TryAcquire(TimeSpan timeout)
    {
        if (!locked)
        {
            // On timeout this returns false instead of throwing, and it returns true at once if
            // the lock is already held.
            if (!Monitor.TryEnter(target, timeout)) return false;
            locked = true;
        }
        return true;
    }

    public bool TryAcquireMs(int timeout)
    {
        if (!locked)
        {
            if (!Monitor.TryEnter(target, timeout)) return false;
            locked = true;
        }
        return true;
    }

    public void Unlock()
    {
        if (locked)
        {
            // The flag is cleared before Exit, so a second Unlock, or a Dispose after Unlock, does
            // not exit the monitor twice.
            locked = false;
            Monitor.Exit(target);
        }
    }

    protected virtual void ReleaseResources(bool disposing)
    {
        if (disposing)
        {
            Unlock();
        }
    }

    public void Dispose()
    {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }
}
