/*
 * Modal dialog that restores a backup copy into a folder. It lists the copies that
 * BackupEngine.ListBackups finds under the NAS folder and, when the local copy is enabled, under
 * the local folder, newest first with their date and folder. The target starts at the database
 * folder; another folder relocates the database. The restore runs on its own thread, and its log
 * lines go to the dialog's log box and to the monthly log.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DBBackupManager
{
    class RestoreForm : Form
    {
        private ListBox lbCopies = new ListBox();
        private TextBox tTarget = new TextBox();
        private TextBox tLog = new TextBox();
        /// <summary>Paths of the listed copies, in the order of lbCopies.</summary>
        private readonly List<string> copies = new List<string>();

        public RestoreForm()
        {
            Text = Lang.S("title_restore");
            Width = 720; Height = 540;
            StartPosition = FormStartPosition.CenterParent;
            Font = new Font("Segoe UI", 9F);
            Icon = Ico.App();

            // Blank prefix means DB, as in RunBackup.
            string prefix = Config.Get("Prefix");
            if (string.IsNullOrWhiteSpace(prefix)) prefix = "DB";
            copies.AddRange(BackupEngine.ListBackups(Config.Get("NasPath"), prefix));
            if (Config.GetBool("LocalCopyEnabled")) copies.AddRange(BackupEngine.ListBackups(Config.Get("LocalCopyPath"), prefix));
            copies.Sort((a, b) => BackupEngine.SafeWriteTime(b).CompareTo(BackupEngine.SafeWriteTime(a)));
            foreach (string p in copies)
                lbCopies.Items.Add(BackupEngine.SafeWriteTime(p).ToString("yyyy-MM-dd HH:mm:ss") + "   " + Path.GetFileName(p) + "   (" + Path.GetDirectoryName(p) + ")");

            Label lCopies = new Label { Left = 12, Top = 12, Width = 680, Text = Lang.S("l_copies") };
            lbCopies.SetBounds(12, 32, 680, 180);
            lbCopies.HorizontalScrollbar = true;
            Label lTarget = new Label { Left = 12, Top = 222, Width = 680, Text = Lang.S("l_target") };
            tTarget.SetBounds(12, 242, 576, 24);
            tTarget.Text = Config.Get("SourcePath");
            Button browse = new Button { Left = 596, Top = 240, Width = 96, Height = 26 };
            Theme.StyleButton(browse);
            browse.Text = Lang.S("browse");
            browse.Click += (s, e) =>
            {
                using (FolderBrowserDialog dl = new FolderBrowserDialog())
                    if (dl.ShowDialog() == DialogResult.OK) tTarget.Text = dl.SelectedPath;
            };
            Button go = new Button { Left = 12, Top = 280, Width = 200, Height = 34 };
            Theme.StyleButton(go);
            go.Text = Lang.S("b_restore_go");
            go.Click += (s, e) => RestoreSelected();
            Label lJournal = new Label { Left = 12, Top = 326, Width = 200, Text = Lang.S("l_journal") };
            tLog.SetBounds(12, 346, 680, 140);
            tLog.Multiline = true; tLog.ReadOnly = true;
            tLog.ScrollBars = ScrollBars.Vertical;
            Controls.AddRange(new Control[] { lCopies, lbCopies, lTarget, tTarget, browse, go, lJournal, tLog });
        }

        private void RestoreSelected()
        {
            string target = tTarget.Text.Trim();
            if (lbCopies.SelectedIndex < 0 || target.Length == 0) { MessageBox.Show(Lang.S("msg_no_copy")); return; }
            string copy = copies[lbCopies.SelectedIndex];
            // Runs off the UI thread, as BackupNow runs its backup.
            Thread t = new Thread(() =>
            {
                bool ok = BackupEngine.Restore(copy, target, Log);
                Log(ok ? Lang.S("done") : Lang.S("failed"));
            });
            t.IsBackground = true; t.Start();
        }

        // Journalise dans la zone de texte (thread-safe) et via Logger
        private void Log(string m)
        {
            // Once the dialog is closed, the line still goes to the log file.
            if (tLog.InvokeRequired)
            {
                try { tLog.BeginInvoke((Action)(() => Log(m))); } catch (InvalidOperationException) { Logger.Write(m); }
                return;
            }
            tLog.AppendText(m + Environment.NewLine);
            Logger.Write(m);
        }
    }
}
