/*
 * Exercises the static Engine and its helpers against a fixed set of test plugins. It covers
 * plugin discovery, element creation across fallback levels, graphs and project saving, sound
 * routing, device loss, resolution limits, cache names, paths, the background dispatcher and codec
 * modes. Engine state is static and shared by every test, so a test that changes a switch, the
 * plugin lists, PATH or the current directory puts it back in a finally block or right after
 * reading it. Tests that need a fresh static state run a static method through
 * TestEngine.RunInNewDomain, and that method hands its result back through the domain data slot
 * "result".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using melvimex;
using melvimex.TestPlugins;
using Xunit;

public class EngineTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so TestEngine.Start runs before every test.
    /// </summary>
    public EngineTests()
    {
        TestEngine.Start();
    }

    /// <summary>
    /// The 16-byte default matters to the cache-name test, which grows a file to 17 bytes to change
    /// its hash.
    /// </summary>
    static string TempFile(string name, int size = 16)
    {
        string path = TestEngine.TempPath(name);
        File.WriteAllBytes(path, new byte[size]);
        return path;
    }

    [Fact]
    public void PluginDiscoveryFillsTheListsAndSkipsUnlabelledTypes()
    {
        var names = Engine.FileSourcePluginList.Select(f => f.Info.Name).ToList();
        // The names are sorted before comparing because discovery order isn't asserted.
        Assert.Equal(new[] { "locked", "movie A", "movie B" }, names.OrderBy(n => n));
        Assert.Equal("title", Engine.TextSourcePluginList.Single().Info.Name);
        Assert.Equal(3, Engine.TextSourcePluginList.Single().Info.BuildVersion);
        Assert.Equal("sparkle", Engine.VisualEffectPluginList.Single().charCode);
    }

    [Fact]
    public void CreateFileSourceElementWalksFallbackLevelsInPriorityOrder()
    {
        // Extension matching ignores case. With the third argument false, levels 0, 1 and 2 give
        // MovieSourceA, MovieSourceB and LockedSource, and a level past the last plugin gives
        // null.
        Assert.IsType<MovieSourceA>(Engine.CreateFileSourceElement("clip.MP4", 0, false));
        Assert.IsType<MovieSourceB>(Engine.CreateFileSourceElement("clip.mp4", 1, false));
        Assert.IsType<LockedSource>(Engine.CreateFileSourceElement("clip.mp4", 2, false));
        Assert.Null(Engine.CreateFileSourceElement("clip.mp4", 3, false));
        Assert.IsType<MovieSourceA>(Engine.CreateFileSourceElement("clip.mov", 0));
        Assert.Null(Engine.CreateFileSourceElement("clip.avi", 0));

        // With the third argument true the first two levels swap. Level 0 is MovieSourceB, which
        // keeps the URI and reports UseIntegratedCodec, and level 1 is MovieSourceA.
        var element = (MovieSourceB)Engine.CreateFileSourceElement("clip.mp4", 0, true);
        Assert.Equal("clip.mp4", element.fileUri);
        Assert.True(element.UseIntegratedCodec);
        Assert.IsType<MovieSourceA>(Engine.CreateFileSourceElement("clip.mp4", 1, true));
    }

    [Fact]
    public void ForcedFallbackGivesTheLastPluginOnceUntilCleared()
    {
        // The extension is set twice with different case, yet one clear of ".mp4" later turns it
        // off, so case is ignored and repeated settings don't stack.
        Engine.setForceFallBackFileType(".MP4", true);
        Engine.setForceFallBackFileType(".mp4", true);
        try
        {
            Assert.True(Engine.isForceFallBackFileType("a.mp4"));
            // While forced, level 0 jumps straight to the last plugin and level 1 already gives
            // null.
            Assert.IsType<LockedSource>(Engine.CreateFileSourceElement("clip.mp4", 0, false));
            Assert.Null(Engine.CreateFileSourceElement("clip.mp4", 1, false));
        }
        finally
        {
            Engine.setForceFallBackFileType(".mp4", false);
        }
        Assert.False(Engine.isForceFallBackFileType("a.mp4"));
        // The video and audio fallback lists also ignore case, and .mp4 is not on the video list.
        Assert.True(Engine.isFallBackVideoFileType("a.MOV") && Engine.isFallBackVideoFileType("a.m4v"));
        Assert.False(Engine.isFallBackVideoFileType("a.mp4"));
        Assert.True(Engine.isFallBackAudioFileType("a.M4A"));
    }

    [Fact]
    public void LocalFileSourceHoldsTheFileReadOnlyUntilReleased()
    {
        string path = TempFile("locked.jpg");
        var element = (LockedSource)Engine.CreateFileSourceElement(path, 0);
        Assert.Equal(path, element.fileUri);
        Assert.True(element.IsLocked);
        // While the file is held, opening it for writing fails but opening it to read with shared
        // reading still works.
        Assert.Throws<IOException>(() => new FileStream(path, FileMode.Open, FileAccess.Write).Dispose());
        using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) { }

        // The second release must be harmless; after it a writer can open the file.
        element.releaseFileLock();
        element.releaseFileLock();
        new FileStream(path, FileMode.Open, FileAccess.Write).Dispose();

        // Reassigning fileUri before Dispose checks that Dispose still leaves the element
        // unlocked.
        element.fileUri = path;
        element.Dispose();
        Assert.False(element.IsLocked);
        File.Delete(path);
    }

    [Fact]
    public void TextEffectAndCaptureElementsComeFromTheirPlugins()
    {
        Assert.IsType<TitleSource>(Engine.CreateTextSourceElement());
        Assert.IsType<SparkleEffect>(Engine.CreateEffectElement("sparkle"));
        // Effect lookup by charCode is case-sensitive, so "Sparkle" finds nothing.
        Assert.Null(Engine.CreateEffectElement("Sparkle"));
        EffectElementCategory category = Engine.VisualEffectPluginList.Single().Category;
        Assert.Equal(EffectElementCategoryKey.Pen, category.Key);
        Assert.Equal("Pen", category.Name);
        Assert.IsType<TestCaptor>(Engine.CreateCaptureGraph().Source);
    }

    [Fact]
    public void CaptureGraphIsNullWithNoCaptorPlugin()
    {
        // Initializing with a zero handle leaves no captor and no text source plugin.
        // UpdatePluginLists in the finally block restores the lists for the other tests.
        Engine.initialize(IntPtr.Zero);
        try
        {
            Assert.Null(Engine.CreateCaptureGraph());
            Assert.Null(Engine.CreateTextSourceElement());
        }
        finally
        {
            Engine.UpdatePluginLists();
        }
    }

    static void TuningNameInDravoNiaFit()
    {
        // The flag is set only inside the new domain, so this domain keeps its own value.
        Engine.IsDravoNiaFit = true;
        AppDomain.CurrentDomain.SetData("result", EffectCategories.GetCategory(EffectElementCategoryKey.Tuning).Name);
    }

    [Fact]
    public void TuningCategoryIsNamedForBrightnessInDravoNiaFit()
    {
        Assert.Equal("Brightness and so on", TestEngine.RunInNewDomain(TuningNameInDravoNiaFit));
        Assert.Equal("Tuning", EffectCategories.GetCategory(EffectElementCategoryKey.Tuning).Name);
        // An undefined key such as 7 gives null.
        Assert.Null(EffectCategories.GetCategory((EffectElementCategoryKey)7));
    }

    [Fact]
    public void GraphHandsEachElementItsPluginTypesResource()
    {
        Graph graph = Engine.CreateGraph();
        Assert.Equal(Engine.SamplesPerSec, graph.audioSetting.samplesPerSec);
        var first = (SparkleEffect)Engine.CreateEffectElement("sparkle");
        var second = (SparkleEffect)Engine.CreateEffectElement("sparkle");
        // The two elements sit in different graphs yet receive the same resource object, so the
        // resource belongs to the plugin type, not to a graph.
        graph.addLayer(new GraphLayer(1, first));
        Engine.CreateGraph().addLayer(new GraphLayer(2, second));
        Assert.IsType<ParticleEffectElementResource>(first.Given);
        Assert.Same(first.Given, second.Given);
    }

    [Fact]
    public void GraphSaveWritesLayersInPriorityOrder()
    {
        Graph graph = Engine.CreateGraph();
        // Layers are added out of order, priority 5 before 1, and the saved file lists priority 1
        // first.
        graph.addLayer(new GraphLayer(5, Engine.CreateFileSourceElement("b.mp4", 0, false)));
        graph.addLayer(new GraphLayer(1, Engine.CreateTextSourceElement()));
        string path = TempFile("project.xml");
        using (var writer = new ProjectWriter(path))
        {
            // Passing true writes the assembly version as the Version attribute; passing false
            // leaves it out, as the next test shows.
            Assert.True(graph.save(writer, true));
        }

        XElement root = XDocument.Load(path).Root;
        Assert.Equal("Graph", root.Name);
        Assert.Equal(typeof(Engine).Assembly.GetName().Version.ToString(), (string)root.Attribute("Version"));
        Assert.Equal(new[] { "1", "5" }, root.Elements("Layer").Select(l => (string)l.Attribute("Priority")));
        Assert.Equal("Title", root.Elements("Layer").First().Elements().Single().Name);
        Assert.Equal("b.mp4", (string)root.Elements("Layer").Last().Element("Movie").Attribute("Uri"));
        File.Delete(path);
    }

    [Fact]
    public void GraphSaveGivesUpWhenAnotherThreadHoldsTheGraph()
    {
        Graph graph = Engine.CreateGraph();
        using (var held = new ManualResetEvent(false))
        using (var release = new ManualResetEvent(false))
        {
            // The holder thread takes the graph with tryEnter(0) and keeps it until release is
            // set.
            var holder = new Thread(() => { graph.tryEnter(0); held.Set(); release.WaitOne(); graph.exit(); });
            holder.Start();
            held.WaitOne();
            string path = TempFile("locked-project.xml");
            using (var writer = new ProjectWriter(path))
            {
                // save returns false instead of waiting, and no Graph node reaches the file.
                Assert.False(graph.save(writer, false));
            }
            release.Set();
            holder.Join();
            Assert.DoesNotContain("Graph", File.ReadAllText(path));
            using (var writer = new ProjectWriter(path))
            {
                Assert.True(graph.save(writer, false));
            }
            Assert.Null(XDocument.Load(path).Root.Attribute("Version"));
            File.Delete(path);
        }
    }

    [Fact]
    public void SoundIsRoutedToTheOutputModule()
    {
        Engine.soundStart(null);
        Assert.True(DSSoundOut.Playing);
        var packet = new AudioPacket { samplesPerSec = 44100, numChannels = 2, sampleCount = 2, data = new[] { 0f, 1f, -1f, 0.5f } };
        Engine.soundOut(null, packet);
        // Each float is scaled by 32767 and truncated: 0.5 gives 16383.5, kept as 16383, and -1
        // gives -32767. soundedDataCount counts all four values of the two stereo samples.
        Assert.Equal(new short[] { 0, 32767, -32767, 16383 }, DSSoundOut.Played);
        Assert.Equal(4, packet.soundedDataCount);
        Engine.soundReset(null);
        Assert.Empty(DSSoundOut.Played);
        Engine.soundStop(null);
        Assert.False(DSSoundOut.Playing);

        // NumChannels feeds the output setting directly and is restored in finally because it is
        // static.
        Engine.NumChannels = 6;
        try
        {
            Assert.Equal(6, Engine.getSoundOutAudioSetting().numChannels);
        }
        finally
        {
            Engine.NumChannels = 2;
        }
    }

    static void SoundSettingBeforeInitialize()
    {
        // In a fresh domain soundStart runs before any initialize. Playback doesn't start and the
        // setting falls back to 16 bits, 2 channels and 44100 Hz; the final 0 means not playing.
        Engine.soundStart(null);
        AudioSetting setting = Engine.getSoundOutAudioSetting();
        AppDomain.CurrentDomain.SetData("result", new[] { setting.bitPerSample, setting.numChannels, setting.samplesPerSec, DSSoundOut.Playing ? 1 : 0 });
    }

    [Fact]
    public void WithNoSoundModuleTheDefaultFormatIsUsed()
    {
        Assert.Equal(new[] { 16, 2, 44100, 0 }, TestEngine.RunInNewDomain(SoundSettingBeforeInitialize));
    }

    class Recorder : DrawingResource
    {
        public readonly List<string> Calls = new List<string>();
        public override void onLostDevice() { Calls.Add("lost"); }
        public override void onResetDevice() { Calls.Add("reset"); }
    }

    [Fact]
    public void ALostDeviceIsResetAndEveryResourceIsTold()
    {
        // Nothing else registers the recorder, so constructing it is what lets verifyDevice tell
        // it about device events.
        var recorder = new Recorder();
        Assert.True(Engine.verifyDevice());
        Assert.Empty(recorder.Calls);

        Drawing.loseDevice();
        Assert.True(Engine.isDeviceLost());
        // After a loss, verifyDevice resets the device, calls onLostDevice before onResetDevice,
        // and clears the manager's lost flag.
        Assert.True(Engine.verifyDevice());
        Assert.False(Engine.isDeviceLost());
        Assert.Equal(new[] { "lost", "reset" }, recorder.Calls);
        Assert.False(DrawingResourceManager.isLost);
    }

    [Fact]
    public void ResolutionAndFrameRateLimitsAreInclusive()
    {
        // Both ends count: width and height run from 1 to 2048, and frame rate from 1 to 60, so
        // 60.01 is already out.
        Assert.True(Engine.ValidWidth(1) && Engine.ValidWidth(2048));
        Assert.False(Engine.ValidWidth(0) || Engine.ValidWidth(2049));
        Assert.True(Engine.ValidHeight(2048));
        Assert.False(Engine.ValidHeight(2049));
        Assert.True(Engine.ValidFPS(1) && Engine.ValidFPS(60));
        Assert.False(Engine.ValidFPS(60.01));
    }

    [Fact]
    public unsafe void CorrectResolutionFitsTheBoxAndRoundsToFour()
    {
        int w, h;
        Assert.Equal(0.5, Engine.CorrectResolution(1920, 1080, InternalResolutionSetting.HALF, &w, &h));
        Assert.Equal((960, 540), (w, h));
        // SAFE shrinks 1920x1080 to 512x288, keeping the 16:9 shape.
        Engine.CorrectResolution(1920, 1080, InternalResolutionSetting.SAFE, &w, &h);
        Assert.Equal((512, 288), (w, h));
        Assert.Equal(1.0, Engine.CorrectResolution(640, 480, InternalResolutionSetting.SD, &w, &h));
        Assert.Equal((640, 480), (w, h));
        // A plain 0.5 scale turns 1366x768 into 683x384, and the width rounds down to a multiple
        // of four, giving 680.
        Engine.CorrectResolution(1366, 768, 0.5, &w, &h);
        Assert.Equal((680, 384), (w, h));
    }

    [Fact]
    public void ThumbnailCacheNamesFollowPathSizeAndType()
    {
        // The two file names differ only in é versus è, and their hashes must differ.
        string a = TempFile("caf\u00e9.jpeg"), b = a.Replace("\u00e9", "\u00e8");
        File.Copy(a, b);
        Engine.setCashDir("/cache");
        Assert.Equal("/cache", Engine.getCashDir());
        // The hash is 32 lowercase hex digits, and a JPEG's cache file is that hash plus
        // ".dravonia.jpg" inside the cache directory, which is never created here.
        string hash = Engine.getStringHash(a);
        Assert.Matches("^[0-9a-f]{32}$", hash);
        Assert.NotEqual(hash, Engine.getStringHash(b));
        Assert.Equal(Path.Combine("/cache", hash + ".dravonia.jpg"), Engine.getCashFilePath(a));

        // Growing the file from 16 to 17 bytes changes the hash, so the file size is part of it.
        File.WriteAllBytes(a, new byte[17]);
        Assert.NotEqual(hash, Engine.getStringHash(a));
        string png = TempFile("clip.mp4");
        Assert.EndsWith(".dravonia.png", Engine.getCashFilePath(png));
        File.Delete(a);
        File.Delete(b);
        File.Delete(png);
    }

    [Fact]
    public void DllDirectoriesGoAheadOfThePathAndTheCurrentDirectoryResets()
    {
        string old_path = Environment.GetEnvironmentVariable("PATH");
        Engine.SetDllDir();
        string path = Environment.GetEnvironmentVariable("PATH");
        // PATH is restored at once so a failing assertion can't leave it changed. The new value is
        // the codec dir, the plugin dir, then the old PATH, joined with semicolons.
        Environment.SetEnvironmentVariable("PATH", old_path);
        Assert.StartsWith(Engine.getCodecDirPath() + ";" + Engine.getPluginDirPath() + ";", path);
        Assert.EndsWith(";" + old_path, path);

        string old_dir = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Engine.resetCurrentDir();
        Assert.Equal(Engine.getExeDirPath(), Directory.GetCurrentDirectory());
        Directory.SetCurrentDirectory(old_dir);
    }

    [Fact]
    public void BackgroundDispatcherRunsQueuedWorkInOrderOnItsThread()
    {
        Assert.Same(Engine.bgDispatcher, Engine.bgDispatcher);
        var seen = new List<string>();
        using (var done = new ManualResetEvent(false))
        {
            // Queued work runs in order on a thread named "Engine". The wait is capped at five
            // seconds so a stuck dispatcher fails instead of hanging.
            Engine.bgDispatcher.BeginInvoke(() => seen.Add("first"));
            Engine.bgDispatcher.BeginInvoke(() => { seen.Add(Thread.CurrentThread.Name); done.Set(); });
            Assert.True(done.WaitOne(5000));
        }
        Assert.Equal(new[] { "first", "Engine" }, seen);
    }

    static void CodecInfoWithCodecFolder()
    {
        string before = IntegratedCodecManager.getInfo();
        IntegratedCodecManager.disableIntegratedDecode(true);
        AppDomain.CurrentDomain.SetData("result", before + "|" + IntegratedCodecManager.getInfo());
    }

    [Fact]
    public void IntegratedCodecModesFollowTheCodecFolderAndTheSwitches()
    {
        // Without the codec folder everything is disabled, and disableIntegratedEncode(false) does
        // not switch encoding on.
        Assert.Equal("Integrated CODEC=False\nDecode=Disabled\nEncode=Disabled", IntegratedCodecManager.getInfo());
        IntegratedCodecManager.disableIntegratedEncode(false);
        Assert.Equal(IntegratedCodecManager.EncodeMode.Disabled, IntegratedCodecManager.encodeMode);

        string codec_dir = Path.Combine(Engine.getExeDirPath(), "LoiLo.Codec");
        Directory.CreateDirectory(codec_dir);
        try
        {
            // With the folder present in a fresh domain, both modes start at Full. Disabling
            // decode leaves encode at Full.
            Assert.Equal("Integrated CODEC=True\nDecode=Full\nEncode=Full|Integrated CODEC=True\nDecode=Disabled\nEncode=Full",
                TestEngine.RunInNewDomain(CodecInfoWithCodecFolder));
        }
        finally
        {
            Directory.Delete(codec_dir);
        }
    }
}
