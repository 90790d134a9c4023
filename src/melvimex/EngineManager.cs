/*
 * Loads plugin factories by reflection, creates graphs, source, effect and capture elements from
 * them, and passes audio to an optional sound-out module. It also supplies path, resolution,
 * file-type fallback and thumbnail-cache helpers to the rest of the engine.
 * UpdatePluginAssemblyList has to fill assemblyList before the UpdateUnitList passes scan it. The
 * Create methods then read the lists those passes filled. Lock, Unlock and verifyDevice share the
 * monitor on objForSynchro.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.Threading;

namespace melvimex
{
	public sealed partial class Engine
	{
		// plugin list
		static private List<FileSourcePluginFactory> fileSourceList;
		static private List<TextSourcePluginFactory> textSourceList;
		static private List<EffectPluginFactory> effectList;
		static private List<CaptorPluginFactory> captorList;
		/// <summary>
		/// Every UpdateUnitList overload scans this list, so it must be filled before those passes
		/// run.
		/// </summary>
		static private List<Assembly> assemblyList;

		// module setting
		static private PluginResource pluginResource = null;

		// for sound out
		static private object objForSynchro;
		static private IntPtr parentWindow = IntPtr.Zero;
		/// <summary>
		/// While this is null, every sound call below does nothing and getSoundOutAudioSetting
		/// returns fixed defaults.
		/// </summary>
		static private SoundOutModule soundOutModule = null;

		/// <summary>
		/// Holds lower-cased extensions that are compared with Path.GetExtension output, so an
		/// entry only matches if it keeps its leading dot, for example ".avi" rather than "avi".
		/// </summary>
		static private List<string> fall_back_force_file_type;
		static private string cash_dir;

		// other
		static private BackgroundDispatcher _bgDispatcher;
		static public bool needConvertingDurationForNoMovieSource = false;

		// Culture
		static public System.Globalization.CultureInfo CultureInfo;

		static private InternalResolutionSetting preview_resolution_setting;
		static private InternalResolutionSetting strict_mode_resolution_setting;
		static private InternalResolutionSetting default_preview_resolution_setting;

		/// <summary>
		/// ValidWidth and ValidHeight check their own literal range of 1..2048 and do not read
		/// these fields.
		/// </summary>
		static public int ResolutionMinWidth = 0, ResolutionMaxWidth = 2048;
		static public int ResolutionMinHeight = 0, ResolutionMaxHeight = 2048;

		/// <summary>
		/// ValidFPS reads these bounds, so changing them changes which frame rates it accepts.
		/// </summary>
		static public double FrameRateMinFPS = 1, FrameRateMaxFPS = 60;

		static public int SamplesPerSec = 44100, BitPerSample = 16, NumChannels = 2, NumChannels5p1 = 6;

		static public bool deauthorizePenPressure = false;

		static public EngineResource resource;


		static public bool IsDravoNiaFit = false;

		// module init
		static public bool IsDebugMode { get { return false; } }

		/// <summary>
		/// Puts the codec, plugins, DVDWriter and BDWriter folders beside the executing assembly
		/// ahead of the old process PATH, so native DLL lookup searches them first. Each call
		/// prepends them again, and nothing outside the process changes.
		/// </summary>
		static public void SetDllDir()
		{
			string codec_x86 =  System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\LoiLo.Codec" + @"\";

			string plugin_x86 = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\plugins" + @"\";

			// other
			string old_env_path = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);

			Environment.SetEnvironmentVariable("PATH", string.Format("{0};{1};{2};{3};{4}",
				codec_x86, plugin_x86,
				System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "DVDWriter" + System.IO.Path.DirectorySeparatorChar),
				System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "BDWriter" + System.IO.Path.DirectorySeparatorChar),
				old_env_path),
				EnvironmentVariableTarget.Process);
		}

		/// <summary>
		/// Returns true when the device is not lost. Otherwise it holds the engine lock while
		/// calling Drawing.resetDevice and returns that call's result.
		/// </summary>
		static public bool verifyDevice()
		{
			bool flg = false;

			if (Drawing.isDeviceLost())
			{
				try
				{
					Lock();

					flg = Drawing.resetDevice();
				}
				finally
				{
					// Releases the monitor directly, which has the same effect as Unlock and pairs
					// with the Lock above.
					Monitor.Exit(objForSynchro);
				}

			}
			else
			{
				flg = true;
			}

			return flg;
		}

		static public bool isDeviceLost()
		{
			return Drawing.isDeviceLost();
		}

		// new/delete
		static public Graph CreateGraph()
		{
			// The graph shares the pluginResource built by the last UpdatePluginLists call, which
			// is null before the first call.
			Graph g = new Graph();


			g.SetPluginResource(pluginResource);


			// sound out settings
			AudioSetting setting = getSoundOutAudioSetting();
			g.audioSetting = setting;

			return g;
		}

		static public FileSourceElement CreateFileSourceElement(string path, int fall_back_level){
			return CreateFileSourceElement(path, fall_back_level, null);
		}

		/// <summary>
		/// Finds factories whose ExtList holds the file's extension, ignoring case, and orders them
		/// with the integrated-codec comparer. fall_back_level then picks one by index. With three
		/// matches, level 1 gives the second factory and level 3 gives null. A forced-fallback
		/// extension accepts only level 0 and takes the last factory, so any other level returns
		/// null at once.
		/// </summary>
		static public FileSourceElement CreateFileSourceElement(string path, int fall_back_level, bool? use_integrated_codec){

			// get ext
			string ext = Path.GetExtension(path);

			// Turns ".MP4" into "MP4", and the ToLower below makes it "mp4". A path with no
			// extension leaves "", which matches only a factory that lists an empty string.
			if(ext.Length >= 1 && ext[0] == '.'){
				ext = ext.Remove(0,1);
			}

			// pluginリストから作成
			var usable_list = new List<FileSourcePluginFactory>();

			ext = ext.ToLower();

			// fallback
			bool is_force_fall_back = false;
			if(isForceFallBackFileType(path)){
				if(fall_back_level == 0){
					is_force_fall_back = true;
				}else{
					return null;
				}
			}

			foreach(FileSourcePluginFactory factory in fileSourceList){

				Debug.Assert(factory.ExtList != null);
				var extList = factory.ExtList;

				if (extList != null)
				{
					foreach (string target in extList)
					{
						// A factory that lists the same extension twice is added twice and takes
						// two fallback slots.
						if (ext == target.ToLower())
						{
							usable_list.Add(factory);
						}
					}
				}
			}

			// The global decode mode sets the default, and a non-null argument overrides it for
			// sorting only.
			bool UseIntegratedCodec = IntegratedCodecManager.decodeMode != IntegratedCodecManager.DecodeMode.Disabled;
			if(use_integrated_codec != null){
				UseIntegratedCodec = (bool)use_integrated_codec;
			}
			usable_list.Sort(new FileSourcePluginFactoryComparer(UseIntegratedCodec));

			FileSourceElement element = null;

			// fall back
			if(is_force_fall_back){
				// 層を下げる
				if(usable_list.Count > 0){
					element = usable_list[usable_list.Count - 1].CreateInstance() as FileSourceElement;
					element.fileUri = path;
				}
			}else if(usable_list.Count > fall_back_level){
				// 層を下げる
				element = usable_list[fall_back_level].CreateInstance() as FileSourceElement;
				element.fileUri = path;
			}

			// The element receives the raw nullable, so null tells it the caller did not choose
			// either way.
			if(element as IForceIntegratedCodecState != null){
				(element as IForceIntegratedCodecState).UseIntegratedCodec = use_integrated_codec;
			}

			return element;
		}

		/// <summary>
		/// Only the first text factory is used. It returns null when the list is empty.
		/// </summary>
		static public TextSourceElement CreateTextSourceElement()
		{

			foreach (TextSourcePluginFactory factory in textSourceList)
			{
				return factory.CreateInstance() as TextSourceElement;
			}

			return null;
		}

		/// <summary>
		/// Returns an instance from the first factory whose charCode matches exactly,
		/// case-sensitive, or null if none matches.
		/// </summary>
		static public EffectElement CreateEffectElement(string char_code)
		{
			foreach (EffectPluginFactory factory in effectList.AsReadOnly())
			{
				if(factory.charCode == char_code){
					return factory.CreateInstance() as EffectElement;
				}
			}

			return null;
		}

		/// <summary>
		/// Tries factories in list order until one yields a CaptureSourceElement. It returns null
		/// if the list is null or no factory yields one.
		/// </summary>
		static public CaptureGraph CreateCaptureGraph()
		{
			if (captorList == null)
			{
				return null;
			}

			CaptureSourceElement element = null;

			foreach (CaptorPluginFactory factory in captorList)
			{
				element = factory.CreateInstance() as CaptureSourceElement;
				if(element != null){
					break;
				}
			}

			CaptureGraph graph = null;
			if(element != null){
				graph = new CaptureGraph(element);
			}

			return graph;
		}

		#region 共通処理

		/// <summary>
		/// Monitor is re-entrant per thread, so each Lock must be matched by one Unlock on the same
		/// thread.
		/// </summary>
		static public void Lock()
		{
			Monitor.Enter(objForSynchro);
		}

		static public void Unlock()
		{
			Monitor.Exit(objForSynchro);
		}

		#endregion

		#region プラグイン管理

		/// <summary>
		/// Assemblies are loaded first because every list pass scans assemblyList. The plugin
		/// resource is rebuilt last, so it reflects the new lists.
		/// </summary>
		static public void UpdatePluginLists()
		{
			// take up plugin dll

			Debug.Log("# Plugin Assembly");
			UpdatePluginAssemblyList();
			Debug.Log("\n# VisualFileSource Plugin");
			UpdateUnitList(fileSourceList, typeof(FileSourceElement));
			Debug.Log("\n# VisualTextSource Plugin");
			UpdateUnitList(textSourceList, typeof(TextSourceElement));
			Debug.Log("\n# VisualEffect Plugin");
			UpdateUnitList(effectList, typeof(EffectElement));
			Debug.Log("\n# Captor Plugin");
			UpdateUnitList(captorList, typeof(CaptureSourceElement));

			pluginResource = new Graph().CreatePluginResource();
		}

		/// <summary>
		/// Clears the list, then wraps every public, non-abstract class that derives from baseType,
		/// directly or not, in a factory. A type whose factory constructor throws is skipped
		/// silently. Because Add comes before the log line, an exception thrown while reading Info
		/// leaves the factory in the list. Exceptions from GetTypes are not caught here and leave
		/// UpdatePluginLists.
		/// </summary>
		static void UpdateUnitList(List<FileSourcePluginFactory> list, Type baseType) {
			list.Clear();

			FileSourcePluginFactory factory = null;
			foreach (Assembly assembly in assemblyList)
			{
				// ネームスペースからdll内の型を全部取る
				Type[] classes = assembly.GetTypes();
				foreach (Type type in classes)
				{
					// 実行可能な型かチェックする。
					if (type.IsClass && type.IsPublic && !type.IsAbstract &&
						type.IsSubclassOf(baseType))
					{
						try{
							factory = new FileSourcePluginFactory(assembly, type);
							list.Add(factory);

							Debug.Log(
								string.Format(" auth: {0,-16} | name: {1,-24} | ver: {2}.{3}.{4}",
								factory.Info.Auth,
								factory.Info.Name,
								factory.Info.MajorVersion,
								factory.Info.MinorVersion,
								factory.Info.BuildVersion));
						}catch(Exception){
						}
					}
				}

			}
		}
		/// <summary>
		/// Same scan as the file-source pass, but it builds text-source factories.
		/// </summary>
		static void UpdateUnitList(List<TextSourcePluginFactory> list, Type baseType)
		{
			list.Clear();

			TextSourcePluginFactory factory = null;
			foreach (Assembly assembly in assemblyList)
			{
				// ネームスペースからdll内の型を全部取る
				Type[] classes = assembly.GetTypes();
				foreach (Type type in classes)
				{
					// 実行可能な型かチェックする。
					if (type.IsClass && type.IsPublic && !type.IsAbstract &&
						type.IsSubclassOf(baseType))
					{
						{
							try{
								factory = new TextSourcePluginFactory(assembly, type);
								list.Add(factory);

								Debug.Log(
									string.Format(" auth: {0,-16} | name: {1,-24} | ver: {2}.{3}.{4}",
									factory.Info.Auth,
									factory.Info.Name,
									factory.Info.MajorVersion,
									factory.Info.MinorVersion,
									factory.Info.BuildVersion));
							}catch(Exception){
							}
						}
					}
				}

			}
		}
		/// <summary>
		/// Same scan, building effect factories that CreateEffectElement later looks up by
		/// charCode.
		/// </summary>
		static void UpdateUnitList(List<EffectPluginFactory> list, Type baseType)
		{
			list.Clear();

			EffectPluginFactory factory = null;
			foreach (Assembly assembly in assemblyList)
			{
				// ネームスペースからdll内の型を全部取る
				Type[] classes = assembly.GetTypes();
				foreach (Type type in classes)
				{
					// 実行可能な型かチェックする。
					if (type.IsClass && type.IsPublic && !type.IsAbstract &&
						type.IsSubclassOf(baseType))
					{
						{
							try{
								factory = new EffectPluginFactory(assembly, type);
								list.Add(factory);
								Debug.Log(
									string.Format(" auth: {0,-16} | name: {1,-24} | ver: {2}.{3}.{4}",
									factory.Info.Auth,
									factory.Info.Name,
									factory.Info.MajorVersion,
									factory.Info.MinorVersion,
									factory.Info.BuildVersion));
							}catch(Exception){
							}
						}
					}
				}

			}
		}
		/// <summary>
		/// Same scan, building capture factories that CreateCaptureGraph tries in order.
		/// </summary>
		static void UpdateUnitList(List<CaptorPluginFactory> list, Type baseType)
		{
			list.Clear();

			CaptorPluginFactory factory = null;
			foreach (Assembly assembly in assemblyList)
			{
				// ネームスペースからdll内の型を全部取る
				Type[] classes = assembly.GetTypes();
				foreach (Type type in classes)
				{
					// 実行可能な型かチェックする。
					if (type.IsClass && type.IsPublic && !type.IsAbstract &&
						type.IsSubclassOf(baseType))
					{
						{
							try{
								factory = new CaptorPluginFactory(assembly, type);
								list.Add(factory);
								Debug.Log(
									string.Format(" auth: {0,-16} | name: {1,-24} | ver: {2}.{3}.{4}",
									factory.Info.Auth,
									factory.Info.Name,
									factory.Info.MajorVersion,
									factory.Info.MinorVersion,
									factory.Info.BuildVersion));
							}catch(Exception){
							}
						}
					}
				}

			}
		}
		

		static public IList<FileSourcePluginFactory> FileSourcePluginList
		{
			// AsReadOnly wraps the live list instead of copying it, so callers see the contents
			// after any later UpdatePluginLists.
			get { return fileSourceList.AsReadOnly(); }
		}
		static public IList<TextSourcePluginFactory> TextSourcePluginList
		{
			get { return textSourceList.AsReadOnly(); }
		}
		static public IList<EffectPluginFactory> VisualEffectPluginList
		{
			get { return effectList.AsReadOnly(); }
		}
			  
		//=================================================
		#region SoundOut

		static public IntPtr getParentHWND()
		{
			return parentWindow;
		}

		static public void soundStart(object graph)
		{
			if (soundOutModule != null)
			{
				soundOutModule.start(graph);
			}
		}
		/// <summary>
		/// A null packet is dropped, as is any packet sent while no module is set.
		/// </summary>
		static public void soundOut(object graph, AudioPacket packet)
		{
			if (packet != null && soundOutModule != null)
			{
				soundOutModule.soundOut(graph, packet);
			}
		}
		static public void soundStop(object graph)
		{
			if (soundOutModule != null)
			{
				soundOutModule.stop(graph);
			}
		}

		/// <summary>
		/// A reset is sent as an ordinary packet through soundOut, flagged needReset and holding
		/// zero samples.
		/// </summary>
		static public void soundReset(object graph)
		{
			if (soundOutModule != null)
			{
				AudioPacket packet = new AudioPacket();

				packet.needReset = true;
				packet.sampleCount = 0;

				soundOutModule.soundOut(graph, packet);
			}
		}

		static public AudioSetting getSoundOutAudioSetting()
		{
			if (soundOutModule != null)
			{
				return soundOutModule.getAudioSetting();
			}
			else
			{
				// Without a module, graphs get 16-bit stereo at 44100 samples per second.
				AudioSetting setting = new AudioSetting();
				setting.bitPerSample = 16;
				setting.numChannels = 2;
				setting.samplesPerSec = 44100;
				return setting;
			}
		}

		#endregion

		// Preview ResolutionSetting
		static public InternalResolutionSetting PreviewResolutionSetting
		{
			get { return preview_resolution_setting; }
			set { preview_resolution_setting = value; }
		}

		// StrictMode ResolutionSetting
		static public InternalResolutionSetting StrictModeResolutionSetting
		{
			get { return strict_mode_resolution_setting; }
			set { strict_mode_resolution_setting = value; }
		}

		static public InternalResolutionSetting DefaultPreviewResolutionSetting
		{
			get { return default_preview_resolution_setting; }
			set { default_preview_resolution_setting = value; }
		}

		#endregion

		#region 各種共通処理


		// module check
		static public bool moduleTest()
		{
			return true;
		}

		// path
		static public string getExeDirPath()
		{
			return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
		}


		static public string getPluginDirPath()
		{
			// Builds the same plugins folder path that SetDllDir adds to PATH.
			return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\plugins" + @"\";
		}

		static public string getCodecDirPath()
		{
			return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\LoiLo.Codec" + @"\";
		}

		/// <summary>
		/// A failure is ignored and the current directory stays as it was.
		/// </summary>
		static public void resetCurrentDir()
		{
			try
			{
				System.IO.Directory.SetCurrentDirectory(getExeDirPath());
			}
			catch (Exception)
			{

			}
		}

		#endregion

		#region packet

		static public bool ValidWidth(int width)
		{
			return 1 <= width && width <= 2048;
		}

		static public bool ValidHeight(int height)
		{
			return 1 <= height && height <= 2048;
		}

		static public bool ValidFPS(double fps)
		{
			return FrameRateMinFPS <= fps && fps <= FrameRateMaxFPS;
		}

		/// <summary>
		/// Scales both sides and truncates, then rounds each side down to a multiple of 4. At a
		/// rate of 0.5, 1000x750 becomes 500x375 and then 500x372. There is no upper cap here, so a
		/// rate above 1 enlarges.
		/// </summary>
		static public unsafe void CorrectResolution(int src_width, int src_height, double shrink_rate, int* valid_width, int* valid_height){
			
			*valid_width = (int)(src_width * shrink_rate);
			*valid_height = (int)(src_height * shrink_rate);

			// 端数切捨て
			(*valid_width) -= (*valid_width % 4);
			(*valid_height) -= (*valid_height % 4);

		}

		/// <summary>
		/// Picks the rate that fits the source inside a square box of 960 for HALF, 720 for SD or
		/// 512 for SAFE. Any other setting keeps rate 1. The smaller of the two ratios is used so
		/// both sides fit.
		/// </summary>
		static public unsafe double CorrectResolution(int src_width, int src_height, InternalResolutionSetting setting, int* valid_width, int* valid_height)
		{
			double shrink_rate = 1;
			if (setting == InternalResolutionSetting.HALF)
			{
				shrink_rate = Math.Min(960.0 / src_width, 960.0 / src_height);
			}
			else if (setting == InternalResolutionSetting.SD)
			{
				shrink_rate = Math.Min(720.0 / src_width, 720.0 / src_height);
			}
			else if (setting == InternalResolutionSetting.SAFE)
			{
				shrink_rate = Math.Min(512.0 / src_width, 512.0 / src_height);
			}
			else
			{
				// 2k
			}


			// The rate is capped at 1, so a small source is never enlarged. For 1920x1080 with SD,
			// min(0.375, 0.667) gives 0.375, which yields 720x405 and then 720x404, and 0.375 is
			// returned.
			if (shrink_rate > 1)
			{	// 拡大する場合は元のまま
				shrink_rate = 1;
			}

			*valid_width = (int)(src_width * shrink_rate);
			*valid_height = (int)(src_height * shrink_rate);

			// 端数切捨て
			(*valid_width) -= (*valid_width % 4);
			(*valid_height) -= (*valid_height % 4);

			return shrink_rate;
		}
		#endregion

		#region file処理
		/// <summary>
		/// Compares the dotted, lower-cased extension and does not consult the forced-fallback
		/// list.
		/// </summary>
		static public bool isFallBackVideoFileType(string path)
		{
			string ext = Path.GetExtension(path).ToLower();
			return ext == ".mov" || ext == ".m4v";
		}
		static public bool isFallBackAudioFileType(string path)
		{
			string ext = Path.GetExtension(path).ToLower();
			return ext == ".m4a";
		}

		static public bool isForceFallBackFileType(string path)
		{
			string ext = Path.GetExtension(path).ToLower();

			// A linear scan, so matches depend on each entry being lower-case and including its
			// dot.
			foreach (string o in fall_back_force_file_type)
			{
				if (ext == o)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Adding can create duplicates. Removal repeats List.Remove, which drops one occurrence
		/// per call, until none remain.
		/// </summary>
		static public void setForceFallBackFileType(string ext, bool force_fallback)
		{
			string ext_lower = ext.ToLower();

			if (force_fallback)
			{
				fall_back_force_file_type.Add(ext_lower);
			}
			else
			{
				while (fall_back_force_file_type.Remove(ext_lower))
				{
				}
			}
		}

		#endregion

		#region Thumbnail cash

		static public void setCashDir(string dir)
		{
			cash_dir = dir;
		}

		static public string getCashDir()
		{
			return cash_dir;
		}

		/// <summary>
		/// The key combines the lower-cased path and the file length, so a file whose size changes
		/// gets a new cache name. The file must exist, or FileInfo.Length throws. The path is
		/// encoded as UTF-8, so paths that differ only in non-ASCII characters get different keys.
		/// </summary>
		static public string getStringHash(string src_path)
		{
			string path_lower = src_path.ToLower();

			// pathとファイルサイズ
			byte[] path_byte = Encoding.UTF8.GetBytes(path_lower);
			// BitConverter gives the 8 bytes of the long in the platform's byte order.
			byte[] size_byte = BitConverter.GetBytes(new FileInfo(src_path).Length);

			byte[] hash_source = new byte[size_byte.Length + path_byte.Length];
			// The path bytes come first and the size bytes follow, so the same pair always hashes
			// the same way.
			path_byte.CopyTo(hash_source, 0);
			size_byte.CopyTo(hash_source, path_byte.Length);

			string hash_string = null;
			using (System.Security.Cryptography.MD5CryptoServiceProvider md5 =
				new System.Security.Cryptography.MD5CryptoServiceProvider())
			{
				// The MD5 digest becomes 32 lower-case hex characters with no dashes.
				hash_string = BitConverter.ToString(md5.ComputeHash(hash_source)).ToLower().Replace("-", "");
			}

			return hash_string;
		}


		static public string getCashFilePath(string src_path)
		{
			string ext = Path.GetExtension(src_path).ToLower();

			// Only .jpg and .jpeg map to ".jpg". Every other source gets ".png".
			string dest_ext = (ext == ".jpg" || ext == ".jpeg") ? ".jpg" : ".png";

			// For "C:\a\Photo.JPEG" the name is the hash followed by ".dravonia.jpg". A null
			// cash_dir makes Path.Combine throw.
			return Path.Combine(cash_dir, getStringHash(src_path) + ".dravonia" + dest_ext);
		}
		#endregion

		// Dispatcher
		static public BackgroundDispatcher bgDispatcher
		{
			get
			{	// bgDispatcher already initialized
				// The dispatcher is created on first access and the same instance is returned
				// afterward.
				if (_bgDispatcher != null)
				{
					return _bgDispatcher;
				}
				else
				{
					_bgDispatcher = new BackgroundDispatcher("Engine");
					return _bgDispatcher;
				}
			}
		}
	}
}
