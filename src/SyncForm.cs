/*
 * Modal dialog for the folder sync (the Sync* keys). Sync now saves the fields and runs one
 * SyncEngine pass on its own thread. While the real-time box is checked and the dialog is open,
 * a FileSystemWatcher on each folder restarts a short timer on every change, and a pass runs once
 * the changes settle; unchecking the box or closing the dialog stops the watchers. Log lines go
 * to the dialog's log box and to the monthly log.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DBBackupManager
{
    class SyncForm : Form
    {
        static readonly string[] Modes = { "TwoWay", "Mirror" };
        static readonly string[] Conflicts = { "Newer", "Left", "Right" };

        private TextBox tLeft = new TextBox();
        private TextBox tRight = new TextBox();
        private ComboBox cbMode = new ComboBox();
        private ComboBox cbConflict = new ComboBox();
        private CheckBox cVersioning = new CheckBox();
        private TextBox tFilters = new TextBox();
        private CheckBox cRealtime = new CheckBox();
        private TextBox tLog = new TextBox();
        private readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
        /// <summary>Restarted by every change; a pass runs when it ticks.</summary>
        private readonly System.Windows.Forms.Timer settle = new System.Windows.Forms.Timer { Interval = 1500 };
        private volatile bool busy;

        public SyncForm()
        {
            Text = Lang.S("m_sync");
            Width = 720; Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            Font = new Font("Segoe UI", 9F);
            Icon = Ico.App();

            int y = 12;
            PathRow("l_sleft", tLeft, ref y);
            PathRow("l_sright", tRight, ref y);
            cbMode.DropDownStyle = ComboBoxStyle.DropDownList;
            cbMode.Items.AddRange(new object[] { Lang.S("mode_twoway"), Lang.S("mode_mirror") });
            cbConflict.DropDownStyle = ComboBoxStyle.DropDownList;
            cbConflict.Items.AddRange(new object[] { Lang.S("conf_newer"), Lang.S("conf_left"), Lang.S("conf_right") });
            Label lMode = new Label { Left = 12, Top = y + 4, Width = 80, Text = Lang.S("l_smode") };
            cbMode.SetBounds(96, y, 220, 24);
            Label lConflict = new Label { Left = 336, Top = y + 4, Width = 80, Text = Lang.S("l_sconflict") };
            cbConflict.SetBounds(420, y, 220, 24);
            y += 34;
            cVersioning.Text = Lang.S("c_versioning"); cVersioning.SetBounds(12, y, 600, 24);
            y += 30;
            Label lFilters = new Label { Left = 12, Top = y + 4, Width = 330, Text = Lang.S("l_sfilters") };
            tFilters.SetBounds(346, y, 346, 24);
            y += 32;
            cRealtime.Text = Lang.S("m_sync_rt"); cRealtime.SetBounds(12, y, 600, 24);
            y += 32;
            Button go = new Button { Left = 12, Top = y, Width = 220, Height = 34 };
            Theme.StyleButton(go);
            go.Text = Lang.S("m_sync_now");
            go.Click += (s, e) => RunPass();
            Label lJournal = new Label { Left = 12, Top = y + 46, Width = 200, Text = Lang.S("l_journal") };
            tLog.SetBounds(12, y + 66, 680, 200);
            tLog.Multiline = true; tLog.ReadOnly = true;
            tLog.ScrollBars = ScrollBars.Vertical;
            tLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(new Control[] { lMode, cbMode, lConflict, cbConflict, cVersioning, lFilters, tFilters, cRealtime, go, lJournal, tLog });

            tLeft.Text = Config.Get("SyncLeft");
            tRight.Text = Config.Get("SyncRight");
            cbMode.SelectedIndex = Math.Max(0, Array.FindIndex(Modes, m => m.Equals(Config.Get("SyncMode"), StringComparison.OrdinalIgnoreCase)));
            cbConflict.SelectedIndex = Math.Max(0, Array.FindIndex(Conflicts, c => c.Equals(Config.Get("SyncConflict"), StringComparison.OrdinalIgnoreCase)));
            cVersioning.Checked = Config.GetBool("SyncVersioning");
            tFilters.Text = Config.Get("SyncFilters");
            cRealtime.Checked = Config.GetBool("SyncRealtime");

            settle.Tick += (s, e) => RunPass();
            cRealtime.CheckedChanged += (s, e) => { SaveFields(); Watch(cRealtime.Checked); };
            Shown += (s, e) => Watch(cRealtime.Checked);
            FormClosed += (s, e) => { Watch(false); settle.Dispose(); };
        }

        /// <summary>A caption, then the path box and its Browse button on the row below.</summary>
        private void PathRow(string key, TextBox box, ref int y)
        {
            Controls.Add(new Label { Left = 12, Top = y, Width = 680, Text = Lang.S(key) });
            box.SetBounds(12, y + 18, 576, 24);
            Button b = new Button { Left = 596, Top = y + 16, Width = 96, Height = 26 };
            Theme.StyleButton(b);
            b.Text = Lang.S("browse");
            b.Click += (s, e) =>
            {
                using (FolderBrowserDialog dl = new FolderBrowserDialog())
                    if (dl.ShowDialog() == DialogResult.OK) box.Text = dl.SelectedPath;
            };
            Controls.AddRange(new Control[] { box, b });
            y += 52;
        }

        private void SaveFields()
        {
            Config.Set("SyncLeft", tLeft.Text.Trim());
            Config.Set("SyncRight", tRight.Text.Trim());
            Config.Set("SyncMode", Modes[Math.Max(0, cbMode.SelectedIndex)]);
            Config.Set("SyncConflict", Conflicts[Math.Max(0, cbConflict.SelectedIndex)]);
            Config.Set("SyncVersioning", cVersioning.Checked.ToString());
            Config.Set("SyncFilters", string.IsNullOrWhiteSpace(tFilters.Text) ? "*" : tFilters.Text.Trim());
            Config.Set("SyncRealtime", cRealtime.Checked.ToString());
            Config.Save();
        }

        private void RunPass()
        {
            settle.Stop();
            // A pass still running is followed by another once the timer ticks again.
            if (busy) { settle.Start(); return; }
            SaveFields();
            busy = true;
            Thread t = new Thread(() =>
            {
                bool ok = SyncEngine.Run(Log);
                Log(ok ? Lang.S("done") : Lang.S("failed"));
                busy = false;
            });
            t.IsBackground = true; t.Start();
        }

        /// <summary>Starts a watcher on each existing folder, or stops them all.</summary>
        private void Watch(bool on)
        {
            foreach (FileSystemWatcher w in watchers) w.Dispose();
            watchers.Clear();
            if (!on) return;
            foreach (string dir in new[] { tLeft.Text.Trim(), tRight.Text.Trim() })
            {
                if (!Directory.Exists(dir)) continue;
                FileSystemWatcher w = new FileSystemWatcher(dir) { IncludeSubdirectories = true };
                FileSystemEventHandler changed = (s, e) => { try { BeginInvoke((Action)(() => { settle.Stop(); settle.Start(); })); } catch (InvalidOperationException) { } };
                w.Created += changed; w.Changed += changed; w.Deleted += changed;
                w.Renamed += (s, e) => changed(s, e);
                w.EnableRaisingEvents = true;
                watchers.Add(w);
            }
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
