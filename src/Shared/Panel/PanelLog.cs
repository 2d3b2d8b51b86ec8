/*
 * Writes the panel's messages through one shared BepInEx log source and shows the user where the
 * BepInEx log file lies.
 */
using System.IO;
using UnityEngine;
using BepInEx;
using BepInEx.Logging;

namespace Pelderia.Shared.Panel
{
    internal static class PanelLog
    {
        private static readonly ManualLogSource Source = BepInEx.Logging.Logger.CreateLogSource("Allfather's Panel");

        public static void Info(string message) { Source.LogInfo(message); }
        public static void Warning(string message) { Source.LogWarning(message); }
        public static void Error(string message) { Source.LogError(message); }
    }

    internal static class PanelLogFile
    {
        /// <summary>
        /// BepInEx's own log, LogOutput.log in the BepInEx root folder.
        /// </summary>
        public static string FilePath { get { return Path.Combine(Paths.BepInExRootPath, "LogOutput.log"); } }

        // On Windows the file is selected in the file manager; elsewhere the folder is opened.
        public static void Show()
        {
            var file = FilePath;
            var folder = Paths.BepInExRootPath;
            try
            {
                // Only the Windows player with an existing file gets Explorer with the file
                // selected; the started process handle is disposed at once. Any other case opens
                // the root folder as a file URI.
                if (Application.platform == RuntimePlatform.WindowsPlayer && File.Exists(file))
                {
                    using (System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + file + "\"")) { }
                }
                else
                {
                    Application.OpenURL(new System.Uri(folder).AbsoluteUri);
                }
                PanelLog.Info("Showed the log file: " + file);
            }
            catch (System.Exception e)
            {
                // On failure the full path is still logged, so the file can be found by hand.
                PanelLog.Warning("Could not open the log folder (" + e.Message + "). The file is " + file);
            }
        }
    }
}
