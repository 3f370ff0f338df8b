using System;
using System.IO;

namespace Bedrock
{
    /// <summary>
    /// Plug-in log: one line per entry, appended to bedrock.log in the Grasshopper settings folder
    /// and echoed to the console. Safe to call from any thread.
    /// </summary>
    internal static class BedrockLog
    {
        private static readonly object _lock = new object();

        public static string FilePath => Path.Combine(Grasshopper.Folders.SettingsFolder, "bedrock.log");

        public static void Debug(string message) => Write("DEBUG", message);

        public static void Warn(string message) => Write("WARN", message);

        public static void Error(string message, Exception ex) => Write("ERROR", $"{message}: {ex}");

        private static void Write(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
            lock (_lock)
            {
                Console.WriteLine("Bedrock " + line);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
                    File.AppendAllText(FilePath, line + Environment.NewLine);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }
}
