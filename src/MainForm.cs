/*
 * Builds the main window in code and ties it to the settings store. The constructor loads Config,
 * picks the language, builds the menu and the scrolling body, then fills every field from stored
 * values. Each visible caption is registered in R or RM with its text key, so ApplyLanguage can
 * re-read all of them from Lang when the language changes. SaveFromUi writes the fields back to
 * Config. It runs before a schedule is created, a manual backup starts or the restore dialog
 * opens, so those steps use the values on screen. Schedule rows are shown or hidden by matching
 * their string Tags against the frequency combo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DBBackupManager
{
    class MainForm : Form
    {
        // ===== Barre de menus professionnelle =====
        private ToolStripMenuItem miFr, miEn;

        /// <summary>
        /// Stores the control with its text key and sets its current text at once. It returns the
        /// same control, so a control can be created, translated and kept in one expression. Each
        /// call adds a new entry, so a control passed twice is set twice by ApplyLanguage.
        /// </summary>
        private Control Tr(Control c, string key)
        {
            R.Add(new KeyValuePair<Control, string>(c, key));
            c.Text = Lang.S(key);
            return c;
        }

        /// <summary>
        /// Same as Tr, for menu items. ToolStripItems are not Controls, so they need their own
        /// list, RM.
        /// </summary>
        private ToolStripItem TrM(ToolStripItem it, string key)
        {
            RM.Add(new KeyValuePair<ToolStripItem, string>(it, key));
            it.Text = Lang.S(key);
            return it;
        }

        // controles a traduire : labels, boutons, menus
        private readonly List<KeyValuePair<Control, string>> R = new List<KeyValuePair<Control, string>>();
        private readonly List<KeyValuePair<ToolStripItem, string>> RM = new List<KeyValuePair<ToolStripItem, string>>();
        
        /// <summary>
        /// These input fields are created here, then positioned and placed in their groups by
        /// BuildBody. LoadToUi and SaveFromUi read and write them directly.
        /// </summary>
        private TextBox tSource = new TextBox();
        private TextBox tNas = new TextBox();
        private TextBox tLocal = new TextBox();
        private TextBox tPatterns = new TextBox();
        private TextBox tPrefix = new TextBox();
        private TextBox tDailyTime = new TextBox();
        private CheckBox cLocal = new CheckBox();
        private CheckBox cCompress = new CheckBox();
        private ComboBox cbSchedule = new ComboBox();
        private NumericUpDown nHours = new NumericUpDown();
        private NumericUpDown nMinutes = new NumericUpDown();
        private NumericUpDown nRetDaysNas = new NumericUpDown();
        private NumericUpDown nMaxNas = new NumericUpDown();
        private NumericUpDown nRetDaysLoc = new NumericUpDown();
        private NumericUpDown nMaxLoc = new NumericUpDown();
        private CheckBox cEncrypt = new CheckBox();
        private CheckBox cChecksum = new CheckBox();
        private TextBox tEncPass = new TextBox();
        /// <summary>
        /// Shows whether Scheduler reports an existing task. It is refreshed after every enable,
        /// disable and language change.
        /// </summary>
        private Label lblSchedStatus = new Label();
        private TextBox tLog = new TextBox();
        /// <summary>
        /// Scrolling container for everything below the menu. AllControls walks it to find the
        /// tagged schedule controls.
        /// </summary>
        private Panel host = new Panel();

        public MainForm()
        {
            // Config must be loaded before anything reads it. Both the language choice below and
            // the LoadToUi call inside BuildBody depend on it.
            Config.Load();
            // Any value other than en, including an empty setting, falls back to French.
            Lang.Cur = Config.Get("Language") == "en" ? "en" : "fr";
            Text = Config.Product + "  -  " + Config.Author;
            Width = 780; Height = 760;
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font("Segoe UI", 9F);
            MinimumSize = new Size(780, 700);
            Icon = Ico.App();

            // The menu is built first because it creates miFr and miEn, which ApplyLanguage reads.
            BuildMenu();
            host.Dock = DockStyle.Fill;
            host.AutoScroll = true;
            Controls.Add(host);
            // Docked last, so the body fills what the menu leaves instead of sliding under it.
            host.BringToFront();
            // BuildBody ends with LoadToUi, which selects the stored schedule type. ApplyLanguage
            // then refills the combo with translated labels, and PopulateFreq keeps that selected
            // index.
            BuildBody();
            ApplyLanguage();
            UpdateScheduleFields();
            UpdateScheduleStatus();
        }

        private void BuildMenu()
        {
            MenuStrip ms = new MenuStrip();
            ms.Renderer = new ToolStripProfessionalRenderer(new GreenColorTable());
            ms.BackColor = Theme.Green; ms.ForeColor = Color.White;
            ms.Padding = new Padding(6, 2, 0, 2);

            // Sauvegarde
            ToolStripMenuItem mSauv = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_backup"); mSauv.ForeColor = Color.White;
            // Menu items go through TrM so their captions follow the language. Their Click
            // handlers call the same methods as the body buttons, so a menu entry and its button
            // behave alike.
            ToolStripMenuItem mSauvNow = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_backup_now");
            mSauvNow.Click += (s, e) => BackupNow();
            ToolStripMenuItem mRest = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_restore");
            mRest.Click += (s, e) => OpenRestore();
            ToolStripMenuItem mJournal = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_journal");
            mJournal.Click += (s, e) => OpenLog();
            mSauv.DropDownItems.AddRange(new ToolStripItem[] { mSauvNow, mRest, new ToolStripSeparator(), mJournal });

            // Synchronisation
            ToolStripMenuItem mSync = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_sync"); mSync.ForeColor = Color.White;
            ToolStripMenuItem mSyncNow = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_sync_now");
            mSyncNow.Click += (s, e) => OpenSync();
            ToolStripMenuItem mSyncRt = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_sync_rt");
            mSyncRt.Click += (s, e) => OpenSync();
            mSync.DropDownItems.AddRange(new ToolStripItem[] { mSyncNow, mSyncRt });

            // Configuration
            ToolStripMenuItem mCfg = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_config"); mCfg.ForeColor = Color.White;
            ToolStripMenuItem mSave = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_save");
            // Writes every field to Config and logs a confirmation, exactly like the Save button
            // in the body.
            mSave.Click += (s, e) => { SaveFromUi(); Log(Lang.S("msg_saved")); };
            ToolStripMenuItem mOn = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_sched_on");
            mOn.Click += (s, e) => EnableSchedule();
            ToolStripMenuItem mOff = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_sched_off");
            mOff.Click += (s, e) => DisableSchedule();
            ToolStripMenuItem mRemote = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_remote");
            mRemote.Click += (s, e) => OpenRemote();
            ToolStripMenuItem mDir = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_openfolder");
            // The settings folder is created first so Explorer has something to open. Any
            // exception is caught, and the click then does nothing.
            mDir.Click += (s, e) => { try { Directory.CreateDirectory(Config.Dir); Process.Start("explorer.exe", Config.Dir); } catch { } };
            ToolStripMenuItem mQuit = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_quit");
            mQuit.Click += (s, e) => Close();
            mCfg.DropDownItems.AddRange(new ToolStripItem[] { mSave, new ToolStripSeparator(), mOn, mOff,
                new ToolStripSeparator(), mRemote, mDir, mQuit });

            // Langue
            ToolStripMenuItem mLang = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_lang"); mLang.ForeColor = Color.White;
            // The language names are fixed strings and are not registered with TrM, so they stay
            // the same in either language. Their check marks are set by ApplyLanguage.
            miFr = new ToolStripMenuItem("Francais");
            miFr.Click += (s, e) => SetLanguage("fr");
            miEn = new ToolStripMenuItem("English");
            miEn.Click += (s, e) => SetLanguage("en");
            mLang.DropDownItems.AddRange(new ToolStripItem[] { miFr, miEn });

            ToolStripMenuItem mAbout = (ToolStripMenuItem)TrM(new ToolStripMenuItem(), "m_about"); mAbout.ForeColor = Color.White;
            mAbout.Click += (s, e) => ShowAbout();

            ms.Items.AddRange(new ToolStripItem[] { mSauv, mSync, mCfg, mLang, mAbout });
            MainMenuStrip = ms;
            Controls.Add(ms);
        }

        private void BuildBody()
        {
            // y is the running top edge. MakeGroup moves it past each group plus an 8-pixel gap,
            // and the button row and log box are placed from it. Example: y starts at 12, g1 is
            // 150 high, so g2 starts at 12 + 150 + 8 = 170.
            int y = 12;

            // ----- Chemins -----
            GroupBox g1 = MakeGroup("g1", ref y, 150);
            AddPathRow(g1, "l_source", tSource, 24);
            AddPathRow(g1, "l_nas", tNas, 66);
            // The local copy row is laid out by hand rather than with AddPathRow. It has a
            // checkbox instead of a label and sits on a single line.
            Tr(cLocal, "c_local"); cLocal.SetBounds(12, 108, 210, 24);
            tLocal.SetBounds(228, 108, 400, 24);
            tLocal.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Button b1 = MakeBrowse(tLocal); b1.SetBounds(636, 106, 96, 26);
            g1.Controls.AddRange(new Control[] { cLocal, tLocal, b1 });

            // ----- Sauvegarde -----
            GroupBox g2 = MakeGroup("g2", ref y, 150);
            Control lPat = Tr(new Label { Left = 12, Top = 26, Width = 360 }, "l_patterns");
            tPatterns.SetBounds(376, 24, 356, 24); tPatterns.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Tr(cCompress, "c_compress"); cCompress.SetBounds(12, 62, 200, 24);
            Control lPre = Tr(new Label { Left = 230, Top = 64, Width = 160 }, "l_prefix");
            tPrefix.SetBounds(392, 60, 120, 24);
            Tr(cEncrypt, "c_encrypt"); cEncrypt.SetBounds(12, 104, 150, 24);
            Control lPass = Tr(new Label { Left = 172, Top = 106, Width = 80 }, "l_encpass");
            // The password box is masked. LoadToUi fills it with the unprotected stored value.
            tEncPass.SetBounds(256, 102, 190, 24); tEncPass.UseSystemPasswordChar = true;
            Tr(cChecksum, "c_checksum"); cChecksum.SetBounds(470, 104, 240, 24);
            g2.Controls.AddRange(new Control[] { lPat, tPatterns, cCompress, lPre, tPrefix,
                cEncrypt, lPass, tEncPass, cChecksum });

            // ----- Frequence -----
            GroupBox g3 = MakeGroup("g3", ref y, 128);
            Control lSched = Tr(new Label { Left = 12, Top = 28, Width = 80 }, "l_freq");
            cbSchedule.SetBounds(96, 24, 200, 24);
            cbSchedule.DropDownStyle = ComboBoxStyle.DropDownList;
            cbSchedule.SelectedIndexChanged += (s, e) => UpdateScheduleFields();
            Control lTime = Tr(new Label { Left = 312, Top = 28, Width = 110 }, "l_time");
            // Tags mark which frequency a control belongs to. UpdateScheduleFields shows only the
            // controls matching the selected index, so lTime and lH, which share left 312, are
            // never visible together.
            lTime.Tag = "daily";
            tDailyTime.SetBounds(426, 24, 70, 24);
            tDailyTime.Tag = "daily";
            Control lH = Tr(new Label { Left = 312, Top = 28, Width = 60 }, "l_hours"); lH.Tag = "hours";
            // These ranges match the Clamp limits in LoadToUi: 1–168 hours and 1–1440 minutes.
            // Minimum and Maximum must be set before LoadToUi assigns Value, because a
            // NumericUpDown rejects a value outside its range.
            nHours.SetBounds(376, 24, 60, 24); nHours.Minimum = 1; nHours.Maximum = 168; nHours.Tag = "hours";
            Control lM = Tr(new Label { Left = 460, Top = 28, Width = 60 }, "l_minutes"); lM.Tag = "minutes";
            nMinutes.SetBounds(524, 24, 60, 24); nMinutes.Minimum = 1; nMinutes.Maximum = 1440; nMinutes.Tag = "minutes";
            Button bOn = new Button { Left = 12, Top = 60, Width = 200, Height = 30 };
            Theme.StyleButton(bOn);
            Tr(bOn, "m_sched_on");
            bOn.Click += (s, e) => EnableSchedule();
            Button bOff = new Button { Left = 222, Top = 60, Width = 150, Height = 30 };
            Theme.StyleButton(bOff);
            Tr(bOff, "m_sched_off");
            bOff.Click += (s, e) => DisableSchedule();
            lblSchedStatus.SetBounds(12, 98, 720, 22);
            lblSchedStatus.ForeColor = Theme.GreenDark;
            g3.Controls.AddRange(new Control[] { lSched, cbSchedule, lTime, tDailyTime,
                lH, nHours, lM, nMinutes, bOn, bOff, lblSchedStatus });

            // ----- Conservation -----
            GroupBox g4 = MakeGroup("g4", ref y, 96);
            Control lRetNas = Tr(new Label { Left = 12, Top = 26, Width = 140 }, "l_ret_nas");
            // Minimum is left at its default of 0, so zero is accepted for both days and copy
            // counts.
            nRetDaysNas.SetBounds(156, 24, 70, 24); nRetDaysNas.Maximum = 3650;
            Control lMaxNas = Tr(new Label { Left = 236, Top = 26, Width = 70 }, "l_maxcopies");
            nMaxNas.SetBounds(310, 24, 70, 24); nMaxNas.Maximum = 9999;
            Control lRetLoc = Tr(new Label { Left = 400, Top = 26, Width = 150 }, "l_ret_loc");
            nRetDaysLoc.SetBounds(556, 24, 70, 24); nRetDaysLoc.Maximum = 3650;
            Control lMaxLoc = Tr(new Label { Left = 632, Top = 26, Width = 30 }, "l_max");
            nMaxLoc.SetBounds(664, 24, 64, 24); nMaxLoc.Maximum = 9999;
            Control lUnlimited = Tr(new Label { Left = 12, Top = 56, Width = 200, ForeColor = Color.Gray }, "l_unlimited");
            g4.Controls.AddRange(new Control[] { lRetNas, nRetDaysNas, lMaxNas, nMaxNas, lRetLoc, nRetDaysLoc, lMaxLoc, nMaxLoc, lUnlimited });

            // ----- Boutons -----
            Button save = new Button { Left = 12, Top = y, Width = 130, Height = 34 };
            Theme.StyleButton(save);
            Tr(save, "b_save");
            save.Click += (s, e) => { SaveFromUi(); Log(Lang.S("msg_saved")); };
            Button bnow = new Button { Left = 150, Top = y, Width = 190, Height = 34 };
            Theme.StyleButton(bnow);
            Tr(bnow, "b_now");
            bnow.Click += (s, e) => BackupNow();
            Button bres = new Button { Left = 348, Top = y, Width = 200, Height = 34 };
            Theme.StyleButton(bres);
            Tr(bres, "b_restore");
            bres.Click += (s, e) => OpenRestore();
            Button blog = new Button { Left = 556, Top = y, Width = 176, Height = 34 };
            Theme.StyleButton(blog);
            Tr(blog, "b_log");
            blog.Click += (s, e) => OpenLog();
            host.Controls.AddRange(new Control[] { save, bnow, bres, blog });
            // Moves past the 34-pixel buttons plus a 10-pixel gap.
            y += 44;

            // ----- Journal d'activite -----
            Control lJournal = Tr(new Label { Left = 12, Top = y, Width = 200 }, "l_journal");
            y += 20;
            // Anchored on all four sides, so the log box grows and shrinks with the window.
            tLog.SetBounds(12, y, 740, 130);
            tLog.Multiline = true; tLog.ReadOnly = true;
            tLog.ScrollBars = ScrollBars.Vertical;
            tLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            host.Controls.AddRange(new Control[] { lJournal, tLog });

            // Values are loaded only after every control exists and every numeric range is set.
            LoadToUi();
        }

        /// <summary>
        /// Creates a titled group at the current y, adds it to host and moves y below it. Because y
        /// is passed by ref, repeated calls stack the groups without any offset bookkeeping in the
        /// caller.
        /// </summary>
        private GroupBox MakeGroup(string key, ref int y, int height)
        {
            GroupBox g = new GroupBox { Left = 12, Top = y, Width = 744, Height = height };
            g.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Tr(g, key);
            host.Controls.Add(g);
            y += height + 8;
            return g;
        }

        /// <summary>
        /// Each handler captures its own target box, so one helper serves all three path fields. A
        /// cancelled dialog leaves the text unchanged.
        /// </summary>
        private Button MakeBrowse(TextBox target)
        {
            Button b = new Button { Width = 96, Height = 26 };
            Theme.StyleButton(b);
            Tr(b, "browse");
            b.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            b.Click += (s, e) =>
            {
                using (FolderBrowserDialog dl = new FolderBrowserDialog())
                    if (dl.ShowDialog() == DialogResult.OK) target.Text = dl.SelectedPath;
            };
            return b;
        }

        /// <summary>
        /// Places the label on one row and the box 18 pixels below it. The browse button sits 2
        /// pixels higher and is 2 pixels taller, so it lines up with the box.
        /// </summary>
        private void AddPathRow(GroupBox g, string key, TextBox box, int top)
        {
            Control lbl = Tr(new Label { Left = 12, Top = top, Width = 710 }, key);
            box.SetBounds(12, top + 18, 620, 24);
            box.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Button b = MakeBrowse(box); b.SetBounds(636, top + 16, 96, 26);
            g.Controls.AddRange(new Control[] { lbl, box, b });
        }

        /// <summary>
        /// Refills the combo with labels in the current language. Clearing Items resets
        /// SelectedIndex to -1, so the old index is read first and restored afterwards. A -1
        /// becomes 0 (daily), and anything above 2 is capped at 2. Restoring the index raises
        /// SelectedIndexChanged, which refreshes the tagged fields.
        /// </summary>
        private void PopulateFreq()
        {
            int sel = cbSchedule.SelectedIndex; if (sel < 0) sel = 0;
            cbSchedule.Items.Clear();
            cbSchedule.Items.AddRange(new object[] { Lang.S("freq_daily"), Lang.S("freq_hourly"), Lang.S("freq_minutes") });
            cbSchedule.SelectedIndex = Math.Min(sel, 2);
        }

        private void UpdateScheduleFields()
        {
            // Indexes 0, 1 and 2 mean daily, hourly and minutes, the same order PopulateFreq adds
            // the labels and SaveFromUi writes ScheduleType. At index -1, every tagged control is
            // hidden.
            bool daily = cbSchedule.SelectedIndex == 0;
            bool hourly = cbSchedule.SelectedIndex == 1;
            bool minutes = cbSchedule.SelectedIndex == 2;
            // The search is recursive because the tagged controls live inside group g3, not
            // directly in host.
            foreach (Control c in AllControls(host))
            {
                // Controls without a string Tag, such as the group boxes and the path fields, are
                // left as they are.
                string tag = c.Tag as string;
                if (tag == null) continue;
                if (tag == "daily") c.Visible = daily;
                else if (tag == "hours") c.Visible = hourly;
                else if (tag == "minutes") c.Visible = minutes;
            }
        }

        private void UpdateScheduleStatus()
        {
            // The status comes from Scheduler.Exists rather than from Config, so it follows the
            // actual task and not the saved schedule type.
            lblSchedStatus.Text = Scheduler.Exists()
                ? string.Format(Lang.S("st_active"), Config.TaskName)
                : Lang.S("st_inactive");
        }

        /// <summary>
        /// Only Language is written to Config before saving. The other form fields are not read
        /// back here, so unsaved edits stay on screen only.
        /// </summary>
        private void SetLanguage(string lang)
        {
            Lang.Cur = lang == "en" ? "en" : "fr";
            Config.Set("Language", Lang.Cur);
            Config.Save();
            ApplyLanguage();
        }

        private void ApplyLanguage()
        {
            miFr.Checked = Lang.Cur == "fr";
            miEn.Checked = Lang.Cur == "en";
            // Every registered item is re-read from Lang with its stored key. Items created
            // without Tr or TrM keep their fixed text.
            foreach (var kv in R) kv.Key.Text = Lang.S(kv.Value);
            foreach (var kv in RM) kv.Key.Text = Lang.S(kv.Value);
            PopulateFreq();
            UpdateScheduleFields();
            UpdateScheduleStatus();
        }

        private void LoadToUi()
        {
            tSource.Text = Config.Get("SourcePath");
            tNas.Text = Config.Get("NasPath");
            cLocal.Checked = Config.GetBool("LocalCopyEnabled");
            tLocal.Text = Config.Get("LocalCopyPath");
            tPatterns.Text = Config.Get("FilePatterns");
            cCompress.Checked = Config.GetBool("Compress");
            tPrefix.Text = Config.Get("Prefix");
            cEncrypt.Checked = Config.GetBool("Encrypt");
            // The password is stored protected by Sec and unprotected here for display. SaveFromUi
            // protects it again on every save.
            tEncPass.Text = Sec.Unprotect(Config.Get("EncryptPassEnc"));
            cChecksum.Checked = Config.GetBool("Checksum");
            PopulateFreq();
            string st = Config.Get("ScheduleType");
            // Matching ignores case. Any other value, including an empty one, selects daily (0).
            cbSchedule.SelectedIndex = st.Equals("Hourly", StringComparison.OrdinalIgnoreCase) ? 1
                : (st.Equals("Minutes", StringComparison.OrdinalIgnoreCase) ? 2 : 0);
            tDailyTime.Text = Config.Get("DailyTime");
            // Each stored number is clamped into its control's range before assignment. For
            // example, an IntervalHours of 500 shows as 168 instead of throwing.
            nHours.Value = Clamp(Config.GetInt("IntervalHours"), 1, 168);
            nMinutes.Value = Clamp(Config.GetInt("IntervalMinutes"), 1, 1440);
            nRetDaysNas.Value = Clamp(Config.GetInt("RetentionDaysNas"), 0, 3650);
            nMaxNas.Value = Clamp(Config.GetInt("MaxCopiesNas"), 0, 9999);
            nRetDaysLoc.Value = Clamp(Config.GetInt("RetentionDaysLocal"), 0, 3650);
            nMaxLoc.Value = Clamp(Config.GetInt("MaxCopiesLocal"), 0, 9999);
        }

        /// <summary>
        /// Returns decimal because NumericUpDown.Value is decimal. Example: Clamp(0, 1, 168) gives
        /// 1, and Clamp(200, 1, 168) gives 168.
        /// </summary>
        private static decimal Clamp(int v, int min, int max) { return Math.Max(min, Math.Min(max, v)); }

        /// <summary>
        /// Writes every field back, replacing blanks with defaults where needed, and calls
        /// Config.Save once at the end.
        /// </summary>
        private void SaveFromUi()
        {
            Config.Set("SourcePath", tSource.Text.Trim());
            Config.Set("NasPath", tNas.Text.Trim());
            Config.Set("LocalCopyEnabled", cLocal.Checked.ToString());
            Config.Set("LocalCopyPath", tLocal.Text.Trim());
            // A blank pattern is stored as *, and a blank prefix as DB, so these keys never hold
            // empty text after a save.
            Config.Set("FilePatterns", string.IsNullOrWhiteSpace(tPatterns.Text) ? "*" : tPatterns.Text.Trim());
            Config.Set("Compress", cCompress.Checked.ToString());
            Config.Set("Prefix", string.IsNullOrWhiteSpace(tPrefix.Text) ? "DB" : tPrefix.Text.Trim());
            Config.Set("Encrypt", cEncrypt.Checked.ToString());
            Config.Set("EncryptPassEnc", Sec.Protect(tEncPass.Text));
            Config.Set("Checksum", cChecksum.Checked.ToString());
            // The reverse of the mapping in LoadToUi, so a save followed by a reload keeps the
            // same selection.
            Config.Set("ScheduleType", cbSchedule.SelectedIndex == 1 ? "Hourly"
                : (cbSchedule.SelectedIndex == 2 ? "Minutes" : "Daily"));
            Config.Set("DailyTime", tDailyTime.Text.Trim());
            // Counts are saved as integer text. LoadToUi reads them back with GetInt and clamps
            // them.
            Config.Set("IntervalHours", ((int)nHours.Value).ToString());
            Config.Set("IntervalMinutes", ((int)nMinutes.Value).ToString());
            Config.Set("RetentionDaysNas", ((int)nRetDaysNas.Value).ToString());
            Config.Set("MaxCopiesNas", ((int)nMaxNas.Value).ToString());
            Config.Set("RetentionDaysLocal", ((int)nRetDaysLoc.Value).ToString());
            Config.Set("MaxCopiesLocal", ((int)nMaxLoc.Value).ToString());
            Config.Set("Language", Lang.Cur);
            Config.Save();
        }

        private void EnableSchedule()
        {
            // Saves first so the task is created from the values on screen. A failure is logged
            // with an ERR prefix, and the status label is refreshed either way.
            SaveFromUi();
            string err;
            bool ok = Scheduler.Create(out err);
            Log(ok ? Lang.S("msg_sched_on") : ("ERR: " + err));
            UpdateScheduleStatus();
        }

        private void DisableSchedule()
        {
            // Does not save the form first. Removing the task needs none of the current settings.
            string err;
            bool ok = Scheduler.Delete(out err);
            Log(ok ? Lang.S("msg_sched_off") : ("ERR: " + err));
            UpdateScheduleStatus();
        }

        private void OpenRestore()
        {
            // Saves first so the restore dialog reads the current paths from Config.
            SaveFromUi();
            using (RestoreForm f = new RestoreForm()) f.ShowDialog(this);
        }

        private void OpenSync()
        {
            // Opens modally, and using disposes the dialog when it closes. Both sync menu entries
            // come here.
            using (SyncForm f = new SyncForm()) f.ShowDialog(this);
        }

        private void OpenRemote()
        {
            using (RemoteForm f = new RemoteForm()) f.ShowDialog(this);
        }

        private void OpenLog()
        {
            // Opens the current log file in Notepad if it exists, and otherwise shows a message.
            // Any exception from starting the process is ignored.
            try
            {
                if (File.Exists(Logger.CurrentLogFile))
                    Process.Start("notepad.exe", Logger.CurrentLogFile);
                else
                    MessageBox.Show(Lang.S("no_log"));
            }
            catch { }
        }

        // Journalise dans la zone de texte (thread-safe) et via Logger
        private void Log(string m)
        {
            // BackupNow passes Log to the backup engine on a worker thread, so calls can come from
            // off the UI thread. They are re-posted with BeginInvoke, which returns without
            // waiting, so the append and Logger.Write both run on the UI thread. Once the window is
            // closed, the line still goes to the log file.
            if (tLog.InvokeRequired) { try { tLog.BeginInvoke((Action)(() => Log(m))); } catch (InvalidOperationException) { Logger.Write(m); } return; }
            tLog.AppendText(m + Environment.NewLine);
            Logger.Write(m);
        }

        private void ShowAbout()
        {
            string msg = Config.Product + "  v" + Config.Version + "\r\n\r\n"
                + "Auteur / Author : " + Config.Author + "\r\n"
                + "Site : https://www.datasync.example\r\n"
                + "Plateforme : https://portal.datasync.example\r\n\r\n"
                + "Copyright (c) 2026 " + Config.Author + "  -  Licence MIT\r\n\r\n"
                + Lang.S("about_open");
            // A Yes answer opens the site in the default handler. Any failure to start it is
            // ignored.
            if (MessageBox.Show(msg, Lang.S("m_about"), MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                try { Process.Start("https://portal.datasync.example"); } catch { }
            }
        }

        private void BackupNow()
        {
            // Saves first so the run uses the values on screen, then logs the manual start before
            // the thread begins.
            SaveFromUi();
            Log(Lang.S("run_manual"));
            // The backup runs on its own thread so the window stays responsive. IsBackground means
            // this thread does not keep the process alive after the form closes.
            Thread t = new Thread(() =>
            {
                // RunBackup receives Log as its progress callback, and its bool result picks the
                // final message.
                bool ok = BackupEngine.RunBackup(Log);
                Log(ok ? Lang.S("done") : Lang.S("failed"));
            });
            t.IsBackground = true; t.Start();
        }

        /// <summary>
        /// Walks the tree depth-first, yielding each control before its children. For example, host
        /// yields g1, then g1's labels, boxes and buttons, then g2.
        /// </summary>
        private IEnumerable<Control> AllControls(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (Control d in AllControls(c)) yield return d;
            }
        }
    }
}
