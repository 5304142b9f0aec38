/*
 * Modal dialog for the remote destination settings (the Remote* keys). It shows the stored values,
 * the password unprotected with Sec, and Save writes them back with the password protected again,
 * then closes. Cancel closes without touching the settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DBBackupManager
{
    /// <summary>
    /// The fields are laid out top-down by Row, then filled from Config at the end of the
    /// constructor; nothing is written back until Save.
    /// </summary>
    class RemoteForm : Form
    {
        private CheckBox cEnabled = new CheckBox();
        private ComboBox cbType = new ComboBox();
        private TextBox tHost = new TextBox();
        private NumericUpDown nPort = new NumericUpDown();
        private TextBox tUser = new TextBox();
        private TextBox tPass = new TextBox();
        private TextBox tDir = new TextBox();
        private TextBox tUrl = new TextBox();
        private CheckBox cSecure = new CheckBox();

        public RemoteForm()
        {
            Text = Lang.S("title_remote");
            Width = 560; Height = 420;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            Font = new Font("Segoe UI", 9F);
            Icon = Ico.App();

            cEnabled.Text = Lang.S("c_remote"); cEnabled.SetBounds(12, 12, 520, 24);
            Controls.Add(cEnabled);
            // The first row starts below the enabled box, and each Row adds 32. After the seven
            // rows, y is 46 + 7 × 32 = 270: the secure box sits there and the buttons at 306.
            int y = 46;
            cbType.DropDownStyle = ComboBoxStyle.DropDownList;
            cbType.Items.AddRange(new object[] { "FTP", "WebDAV" });
            Row("l_rtype", cbType, ref y);
            Row("l_rhost", tHost, ref y);
            nPort.Minimum = 1; nPort.Maximum = 65535;
            Row("l_rport", nPort, ref y);
            Row("l_ruser", tUser, ref y);
            tPass.UseSystemPasswordChar = true;
            Row("l_rpass", tPass, ref y);
            Row("l_rdir", tDir, ref y);
            Row("l_rurl", tUrl, ref y);
            cSecure.Text = Lang.S("c_rsecure"); cSecure.SetBounds(12, y, 520, 24);
            Controls.Add(cSecure);

            Button save = new Button { Left = 12, Top = y + 36, Width = 130, Height = 34 };
            Theme.StyleButton(save);
            save.Text = Lang.S("b_save");
            // SaveFields runs before Close, so the settings are stored before the dialog returns
            // to its caller.
            save.Click += (s, e) => { SaveFields(); Close(); };
            Button cancel = new Button { Left = 150, Top = y + 36, Width = 130, Height = 34 };
            Theme.StyleButton(cancel);
            cancel.Text = Lang.S("b_cancel");
            cancel.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { save, cancel });

            cEnabled.Checked = Config.GetBool("RemoteEnabled");
            // Any stored type other than WebDAV, blank included, selects FTP, so Save then writes
            // FTP for it.
            cbType.SelectedIndex = Config.Get("RemoteType").Equals("WebDAV", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            tHost.Text = Config.Get("RemoteHost");
            // A NumericUpDown throws when Value is set outside Minimum..Maximum, so the stored
            // port is clamped first. A stored 0 shows as 1, and 70000 shows as 65535.
            nPort.Value = Math.Max(1, Math.Min(65535, Config.GetInt("RemotePort")));
            tUser.Text = Config.Get("RemoteUser");
            // A password that Sec cannot unprotect comes back empty, and saving then stores an
            // empty value.
            tPass.Text = Sec.Unprotect(Config.Get("RemotePassEnc"));
            tDir.Text = Config.Get("RemoteDir");
            tUrl.Text = Config.Get("RemoteUrl");
            cSecure.Checked = Config.GetBool("RemoteSecure");
        }

        /// <summary>A caption on the left and its field beside it; moves y to the next row.</summary>
        private void Row(string key, Control field, ref int y)
        {
            // The caption sits 4 pixels lower than its 24-pixel field, so its text lines up with
            // the field's text.
            Controls.Add(new Label { Left = 12, Top = y + 4, Width = 130, Text = Lang.S(key) });
            field.SetBounds(146, y, 380, 24);
            Controls.Add(field);
            y += 32;
        }

        private void SaveFields()
        {
            Config.Set("RemoteEnabled", cEnabled.Checked.ToString());
            // Index 1 is WebDAV because of the item order set on cbType. Every other index writes
            // FTP.
            Config.Set("RemoteType", cbType.SelectedIndex == 1 ? "WebDAV" : "FTP");
            Config.Set("RemoteHost", tHost.Text.Trim());
            Config.Set("RemotePort", ((int)nPort.Value).ToString());
            Config.Set("RemoteUser", tUser.Text.Trim());
            Config.Set("RemotePassEnc", Sec.Protect(tPass.Text));
            Config.Set("RemoteDir", tDir.Text.Trim());
            Config.Set("RemoteUrl", tUrl.Text.Trim());
            Config.Set("RemoteSecure", cSecure.Checked.ToString());
            Config.Save();
        }
    }
}
