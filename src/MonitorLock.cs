/*
 * Enters the object's monitor on construction and exits it on Dispose, for use in a using block.
 * It keeps no flag, so each instance must be disposed exactly once.
 */
using System;
using System.Threading;

sealed class MonitorLock : IDisposable
{
    readonly object obj;

    public MonitorLock(Object obj)
    {
        this.obj = obj;
        Monitor.Enter(this.obj);
    }

    #region IDisposable メンバ
    void ReleaseResources(bool disposing)
    {
        if (disposing)
        {
            Monitor.Exit(obj);
        }
    }

    public void Dispose()
    {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
