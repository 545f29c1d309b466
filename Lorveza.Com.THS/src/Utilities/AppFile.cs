using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Lorveza.Com.THS.Utilities
{
    /// <summary>
    /// Files of the app in its app-data folder: the app log (one "date|tag|text|severity" line
    /// per entry, severity a LogSeverity letter) and the JSON table files the admin page writes.
    /// </summary>
    public static class AppFile
    {
        const string LogFileName = "AppLog.txt";
        static readonly object logLock = new object();

        static string LogFilePath => Path.Combine(FileSystem.AppDataDirectory, LogFileName);

        /// <summary>
        /// Writes the text to a file of this name in the app-data folder, replacing one of the
        /// same name.
        /// </summary>
        public static Task SaveTextAsync(string text, string fileName)
        {
            Directory.CreateDirectory(FileSystem.AppDataDirectory);
            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, fileName), text);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Appends one line to the app log; startNewFile deletes the log file first.
        /// </summary>
        public static void SaveLogText(string tag, string text, string severity, bool startNewFile = false)
        {
            lock (logLock)
            {
                Directory.CreateDirectory(FileSystem.AppDataDirectory);
                if (startNewFile && File.Exists(LogFilePath))
                {
                    File.Delete(LogFilePath);
                }
                File.AppendAllText(LogFilePath, $"{DateTime.Now:yy-MM-dd HH:mm:ss.fff}|{tag}|{text}|{severity}{Environment.NewLine}");
            }
        }

        /// <summary>
        /// The app log's lines in the order written; none when there is no log yet.
        /// </summary>
        public static IEnumerable<string> ReadLogLines()
        {
            lock (logLock)
            {
                return File.Exists(LogFilePath) ? File.ReadAllLines(LogFilePath) : new string[0];
            }
        }
    }
}
