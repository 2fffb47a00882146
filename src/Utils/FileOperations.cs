using System;
using System.IO;

namespace QuadaRo.AppList.Utils
{
    public static class FileOperations
    {
        /// <summary>
        /// Appends one line with the time, the level and the message to QuadaRo.AppList.log,
        /// beside the settings file.
        /// </summary>
        public static void Log(LogLevel level, string message)
        {
            Directory.CreateDirectory(SettingsHelper.FolderPath);
            File.AppendAllText(Path.Combine(SettingsHelper.FolderPath, "QuadaRo.AppList.log"),
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}{Environment.NewLine}");
        }
    }
}
