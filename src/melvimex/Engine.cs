/*
 * Part of Engine: initialize resets every plug-in list and the shared state, then starts drawing
 * and sound output for the given parent window. UpdatePluginAssemblyList reloads the assembly list
 * from every DLL in the plug-in folder. initialize creates the lists the rest of Engine fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace melvimex
{
	public sealed partial class Engine
	{
		static public void initialize(IntPtr parent_window)
		{
			fileSourceList = new List<FileSourcePluginFactory>();
			textSourceList = new List<TextSourcePluginFactory>();
			effectList = new List<EffectPluginFactory>();
			captorList = new List<CaptorPluginFactory>();
			assemblyList = new List<Assembly>();

			objForSynchro = new object();
			fall_back_force_file_type = new List<string>();
			parentWindow = parent_window;

			// EngineResource is made only after both drawing setups, since its constructor loads
			// pixel shaders.
			DrawingResourceManager.initialize();
			Drawing.initialize(parent_window);
			resource = new EngineResource();
			soundOutModule = new DSSoundOut();
		}

		static private void UpdatePluginAssemblyList()
		{
			// The list is replaced before the folder check, so a missing folder leaves it empty
			// rather than keeping assemblies from an earlier scan.
			assemblyList = new List<Assembly>();
			string dir = getPluginDirPath();
			if (!Directory.Exists(dir))
			{
				return;
			}

			foreach (string path in Directory.GetFiles(dir, "*.dll"))
			{
				Assembly assembly = Assembly.LoadFrom(path);
				assemblyList.Add(assembly);
				Debug.Log(" " + assembly.FullName);
			}
		}
	}
}
