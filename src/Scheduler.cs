/*
 * Manages one Windows scheduled task through schtasks.exe. Each call starts the tool with no
 * window, captures its combined output and treats exit code 0 as success. Create builds the
 * trigger from the saved schedule settings and registers the current executable with a --run
 * argument, replacing any task of the same name. Exists and Delete address the same fixed name.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DBBackupManager
{
    /// <summary>Creates / removes a Windows Task Scheduler task.</summary>
    static class Scheduler
    {
        const string TaskName = Config.TaskName;

        /// <summary>
        /// Reads standard output to the end, then standard error, and only then waits for the
        /// process to exit.
        /// </summary>
        static int Run(string args, out string output)
        {
            ProcessStartInfo psi = new ProcessStartInfo("schtasks.exe", args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;
            using (Process p = Process.Start(psi))
            {
                output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public static bool Exists()
        {
            string o; return Run("/Query /TN \"" + TaskName + "\"", out o) == 0;
        }

        public static bool Create(out string message)
        {
            string exe = Application.ExecutablePath;
            // The escaped quotes survive inside the quoted /TR value, so an executable path with
            // spaces reaches the task as a single argument.
            string cmd = "\\\"" + exe + "\\\" --run";
            string type = Config.Get("ScheduleType");
            string sched;
            // Intervals below 1, including unparsable values read as 0, are raised to 1.
            if (type.Equals("Hourly", StringComparison.OrdinalIgnoreCase))
                sched = "/SC HOURLY /MO " + Math.Max(1, Config.GetInt("IntervalHours"));
            else if (type.Equals("Minutes", StringComparison.OrdinalIgnoreCase))
                sched = "/SC MINUTE /MO " + Math.Max(1, Config.GetInt("IntervalMinutes"));
            else
            {
                // A time not shaped like H:mm or HH:mm falls back to 22:00; e.g. "7:30" passes,
                // while "7h30" does not.
                string t = Config.Get("DailyTime"); if (string.IsNullOrWhiteSpace(t) || !Regex.IsMatch(t, @"^\d{1,2}:\d{2}$")) t = "22:00";
                sched = "/SC DAILY /ST " + t;
            }
            // /F overwrites an existing task, so calling Create again updates the schedule.
            return Run("/Create /F /TN \"" + TaskName + "\" /TR \"" + cmd + "\" " + sched, out message) == 0;
        }

        public static bool Delete(out string message)
        {
            return Run("/Delete /F /TN \"" + TaskName + "\"", out message) == 0;
        }
    }
}
