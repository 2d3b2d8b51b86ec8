// Stand-in for BepInEx.Logging: each line goes to the console and to LogOutput.log in the BepInEx folder.
using System;
using System.IO;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) { Write("Info   ", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error  ", data); }

        private void Write(string level, object data)
        {
            string line = "[" + level + ":" + SourceName + "] " + data;
            Console.WriteLine(line);
            if (Paths.BepInExRootPath != null)
                File.AppendAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"), line + Environment.NewLine);
        }
    }

    public static class Logger
    {
        /// <summary>
        /// Unlike BepInEx, this does not add the source to Logger.Sources; Write prints each line
        /// itself.
        /// </summary>
        public static ManualLogSource CreateLogSource(string sourceName) { return new ManualLogSource(sourceName); }
    }
}
