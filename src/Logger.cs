/*
 * Appends timestamped lines to a log file named after the current year and month, so a new file
 * starts each month. A lock serializes the writes, and any failure to write is silently dropped.
 */
using System;
using System.IO;
using System.Text;

namespace DBBackupManager
{
    /// <summary>Monthly log file in the user's AppData folder (no admin-only location).</summary>
    static class Logger
    {
        static readonly object Lock = new object();

        public static string CurrentLogFile
        {
            // Recomputed on every access, so the first write after a month boundary goes to a new
            // file.
            get { return Path.Combine(Config.LogDir, "backup_" + DateTime.Now.ToString("yyyyMM") + ".log"); }
        }

        public static void Write(string msg)
        {
            try
            {
                Directory.CreateDirectory(Config.LogDir);
                lock (Lock)
                {
                    File.AppendAllText(CurrentLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + msg + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch { }
        }
    }
}
