/*
 * Starts the program. With --run, the argument the scheduled task passes, it runs one backup with
 * no window, sending each line to the monthly log and to the console, and exits with 0 on success
 * or 1 on failure. Without it, it opens the main window.
 */
using System;
using System.Windows.Forms;

namespace DBBackupManager
{
    /// <summary>Point d'entree : fenetre principale, ou sauvegarde planifiee avec --run.</summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (Array.IndexOf(args, "--run") >= 0)
            {
                bool ok = BackupEngine.RunBackup(m => { Logger.Write(m); Console.WriteLine(m); });
                return ok ? 0 : 1;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
            return 0;
        }
    }
}
