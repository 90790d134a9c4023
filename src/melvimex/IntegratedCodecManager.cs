/*
 * Decides once, at type initialization, whether the integrated codec is usable by checking for its
 * directory. It then derives decode and encode modes from that result and from a force-disable
 * flag for each direction. checkRegistry compares a fixed set of local-machine registry values
 * against expected strings and, if any differs, runs a helper executable to rewrite them and
 * reports the outcome in message boxes. FileSourcePluginFactoryComparer orders plugin factories by
 * descending priority.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace melvimex
{
    public class IntegratedCodecManager
    {
        /// <summary>
        /// Both force flags start false, so until a disable call the modes follow usableCodec
        /// alone.
        /// </summary>
        static bool forceDisableDecode = false;
        static bool forceDisableEncode = false;
        static bool usableCodec = false;
        public enum DecodeMode { Disabled, Full }
        public enum EncodeMode { Disabled, Full }

        public static DecodeMode decodeMode;
        public static EncodeMode encodeMode;  // CODECエンコード可能状態

        /// <summary>
        /// Each mode is Full only when the codec is usable and its own force flag is off. For
        /// example, a usable codec with forceDisableEncode set gives Full decode and Disabled
        /// encode.
        /// </summary>
        private static void updateMode()
        {
            if (usableCodec && !forceDisableDecode) decodeMode = DecodeMode.Full;
            else decodeMode = DecodeMode.Disabled;

            if (usableCodec && !forceDisableEncode) encodeMode = EncodeMode.Full;
            else encodeMode = EncodeMode.Disabled;
        }

        static IntegratedCodecManager()
        {
            RegistryKey key = null;

            // Availability is fixed here and never rechecked, even if the directory appears or
            // disappears later.
            if (System.IO.Directory.Exists(Engine.getCodecDirPath()))
            {
                usableCodec = true;
            }
            else
            {
                usableCodec = false;
            }
            // This must follow the assignment of usableCodec, because both modes are derived from
            // it.
            updateMode();

            // Defaults to true on first use of the type, and callers can change it through the
            // setter.
            useH264LightMode = true;

            try
            {
                // CreateSubKey opens the current-user key or creates it. The DWORD 0 is written on
                // every type initialization, and any failure is only printed.
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Haali\Matroska Splitter");

                UInt32 val = 0;
                key.SetValue("ui.trayicon", val, RegistryValueKind.DWord);
                key.Close();
            }
            catch (Exception)
            {
                Debug.Print("failed to set Haali tray icon");
            }
        }

        public static void checkRegistry(Window main_wnd)
        {
            RegistryKey key;

            List<string> subKeys = null;
            List<string> values = null;

            string rootKey = @"SOFTWARE\HaaliMkx\Input";

            subKeys = new List<string>();
            values = new List<string>();

            subKeys.Add("mp4.1");
            values.Add(@"00000000ffffffff,0000000066747970,{B3DE7EDC-0CD4-4d07-B1C5-92219CD475CC}");

            subKeys.Add("mp4.2");
            values.Add(@"00000000ffffffff,000000006d6f6f76,{B3DE7EDC-0CD4-4d07-B1C5-92219CD475CC}");

            subKeys.Add("mp4.3");
            values.Add(@"00000000ffffffff,000000006d646174,{B3DE7EDC-0CD4-4d07-B1C5-92219CD475CC}");

            subKeys.Add("ts.1");
            values.Add(@"ff,47,{B841F346-4835-4de8-AA5E-2E7CD2D4C435}");

            // This starts true and is cleared only when all entries match or the root key is
            // absent.
            bool repairRequired = true;
            string strValue = null;

            // Nothing is checked when the codec is unusable. Otherwise any exception from the
            // registry reads, the helper or the message boxes is caught and dropped.
            if(usableCodec)
            {
                try
                {
                    // The key is opened read-only. A missing root key sets repairRequired to
                    // false, so nothing is repaired in that case.
                    key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(rootKey, false);
                    if (key != null)
                    {
                        // The loop breaks at the first missing or differing value. repairRequired
                        // is cleared only when the last index is reached without a break, that is,
                        // when every entry matched.
                        for (int i = 0; i < subKeys.Count; i++)
                        {
                            {
                                strValue = key.GetValue(subKeys[i]) as string;
                                if (strValue == null || 0 != string.Compare(strValue, values[i]))
                                    break;
                            }

                            if (i == subKeys.Count - 1)
                                repairRequired = false;
                        }
                        key.Close();
                    }
                    else
                    {
                        repairRequired = false;
                    }

                    if (repairRequired)
                    {
                        bool repaired = false;

                        SimpleMessageBox.ShowMessage(main_wnd, MessageTable.get("mesRegRepairStart"));

                        try
                        {
                            // The arguments are a leading 0 followed by root key, subkey name and
                            // value for each entry, separated by spaces, which gives twelve tokens
                            // after the 0 for the four entries.
                            string args = " 0 ";

                            for (int i = 0; i < subKeys.Count; i++)
                            {
                                args += rootKey + " " + subKeys[i] + " " + values[i] + " ";
                            }

                            // WaitForExit blocks the caller until the helper ends. Only exit code
                            // 0 counts as repaired, while a start failure, a null process or a
                            // nonzero code all show the failure message.
                            using (Process proc = Process.Start(Engine.getExeDirPath() + @"\admin.exe", args))
                            if (proc != null)
                            {
                                proc.WaitForExit();
                                if (0 == proc.ExitCode) repaired = true;
                            }
                        }
                        catch (Exception)
                        {
                        }

                        if (repaired)
                        {
                            SimpleMessageBox.ShowMessage(main_wnd, MessageTable.get("mesRegRepairSuccess"));
                        }
                        else
                        {
                            SimpleMessageBox.ShowMessage(main_wnd,  MessageTable.get("mesRegRepairFail"));
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Both modes are recomputed, so the other direction's mode is refreshed too, though from
        /// the same unchanged inputs.
        /// </summary>
        public static void disableIntegratedDecode(bool b)
        {
            forceDisableDecode = b;
            updateMode();
        }

        public static void disableIntegratedEncode(bool b)
        {
            forceDisableEncode = b;
            updateMode();
        }

        public static bool useH264LightMode { get; set; }

        public static bool canUseIntegratedCodec
        {
            get { return usableCodec; }
        }


        public static string getInfo()
        {
            return string.Format("Integrated CODEC={0}\nDecode={1}\nEncode={2}", usableCodec, decodeMode, encodeMode);
        }
        }

    public class FileSourcePluginFactoryComparer : IComparer<FileSourcePluginFactory>
    {
        private bool integrated = false;
        public FileSourcePluginFactoryComparer(bool use_integrated_codec)
        {
            integrated = use_integrated_codec;
        }

        /// <summary>
        /// The higher priority compares as smaller and so sorts first: priorities 5 and 3 give -1,
        /// and 3 and 5 give 1. With use_integrated_codec set, integratedCodecPriority is compared
        /// instead of priority.
        /// </summary>
        public int Compare(FileSourcePluginFactory x, FileSourcePluginFactory y)
        {
            if (x != null && y != null)
            {
                if (integrated)
                {
                    if (x.integratedCodecPriority == y.integratedCodecPriority) return 0;
                    int ret = 1;
                    // Equal values have already returned 0, so this test only ever sees x strictly
                    // greater.
                    if (x.integratedCodecPriority >= y.integratedCodecPriority) ret = -ret;
                    return ret;
                }
                else
                {
                    if (x.priority == y.priority) return 0;
                    int ret = 1;
                    if (x.priority >= y.priority) ret = -ret;
                    return ret;
                }
            }
            // A null on either side compares as equal.
            return 0;
        }
    }
}
