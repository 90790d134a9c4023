using System;
using melvimex;
using Xunit;

// The engine is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the engine as a host does: initialize, then load the plug-ins folder.</summary>
static class TestEngine
{
    static bool started;

    public static void Start()
    {
        if (started) return;
        Engine.initialize(IntPtr.Zero);
        Engine.UpdatePluginLists();
        started = true;
    }

    /// <summary>A new path in the temporary folder ending in name.</summary>
    public static string TempPath(string name)
    {
        return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "melvimex-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "-" + name);
    }

    /// <summary>Runs a static method in a new application domain, where every static starts afresh.</summary>
    public static object RunInNewDomain(CrossAppDomainDelegate callback)
    {
        var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory };
        AppDomain domain = AppDomain.CreateDomain("fresh", null, setup);
        try
        {
            domain.DoCallBack(callback);
            return domain.GetData("result");
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }
}
