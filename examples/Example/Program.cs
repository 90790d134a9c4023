/*
 * Runs the engine once as a host would: initialize creates the plug-in lists and drawing setup the
 * later calls read, so it comes first. The wipe is applied once between two 640x360 targets inside
 * a using block, and the draws it adds to Drawing.Draws are counted. A preview size is asked for,
 * GPS fixes are listed only when a path is given, and the empty graph is saved as XML in the temp
 * folder.
 */
using System;
using System.IO;
using melvimex;

// Does a host's part: starts the engine, applies a transition, sizes a preview, reads GPS fixes
// from the file named on the command line and saves a project.
static class Program
{
    static unsafe void Main(string[] args)
    {
        Engine.initialize(IntPtr.Zero);
        Engine.UpdatePluginLists();
        Console.WriteLine("plug-ins: {0} file sources, {1} effects", Engine.FileSourcePluginList.Count, Engine.VisualEffectPluginList.Count);
        Graph graph = Engine.CreateGraph();

        TransitionData wipe = TransitionHelper.getInTransition(TransitionCharCodes.WipeRight);
        // Marks where the transition's entries start in Drawing.Draws, so the report below
        // subtracts it and reads the first new entry.
        int before = Drawing.Draws.Count;
        using (var target = new CycleTarget(640, 360))
        using (var input = new CycleTarget(640, 360))
        {
            // The sixteen floats, with ones on the diagonal, form the 4x4 identity matrix.
            var param = new ITransition.Parameter { progress = 0.5f, transform = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 } };
            wipe.Transition.apply(target, input, param);
        }
        Console.WriteLine("transition '{0}': {1} draws, technique {2}", wipe.Name, Drawing.Draws.Count - before, Drawing.Draws[before].Technique);

        int width, height;
        // Width and height come back through pointers, which is why Main is unsafe; rate is the
        // call's return value.
        double rate = Engine.CorrectResolution(1920, 1080, InternalResolutionSetting.HALF, &width, &height);
        Console.WriteLine("preview of 1920x1080 at HALF: {0}x{1} (rate {2})", width, height, rate);

        if (args.Length > 0)
        {
            var parser = new AVCParser(args[0]);
            parser.Parse();
            Console.WriteLine("GPS fixes in {0}: {1}", args[0], parser.Coordinates.Count);
            foreach (GPSInfo fix in parser.Coordinates)
            {
                // Prints the first element of each Ref as a character, then the value to five
                // decimals.
                Console.WriteLine("  {0}{1:f5} {2}{3:f5}", (char)fix.GPSLatitudeRef[0], fix.GPSLatitude.ToDouble(),
                    (char)fix.GPSLongitudeRef[0], fix.GPSLongitude.ToDouble());
            }
        }

        // The file name is fixed, so each run overwrites the project saved by the run before.
        string project = Path.Combine(Path.GetTempPath(), "example-project.xml");
        using (var writer = new ProjectWriter(project))
        {
            // True is passed as should_check_for_version; the using block closes the XML writer
            // once save returns.
            graph.save(writer, true);
        }
        Console.WriteLine("project saved to {0}", project);
    }
}
