/*
 * Provides the shared green palette. StyleButton gives a button a flat green look with white bold
 * text, and GreenColorTable supplies matching highlight and border colors to a menu renderer built
 * on ProfessionalColorTable.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DBBackupManager
{
    /// <summary>Green theme colors and button styling.</summary>
    static class Theme
    {
        public static readonly Color Green = Color.FromArgb(34, 164, 71);
        public static readonly Color GreenDark = Color.FromArgb(31, 122, 58);

        /// <summary>
        /// Applies flat style, green fill, no border, white bold text and a hand cursor. A new Font
        /// instance is assigned on every call.
        /// </summary>
        public static void StyleButton(Button b)
        {
            b.FlatStyle = FlatStyle.Flat;
            b.BackColor = Green;
            b.ForeColor = Color.White;
            b.FlatAppearance.BorderSize = 0;
            b.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            b.Cursor = Cursors.Hand;
        }
    }

    // Lighter green color table so the menus match the rest of the UI.
    sealed class GreenColorTable : ProfessionalColorTable
    {
        /// <summary>
        /// Hover and pressed states use pale greens, while item and menu borders use the darker
        /// theme green, so outlines stay visible against the light fill.
        /// </summary>
        public override Color MenuItemSelected { get { return Color.FromArgb(210, 238, 218); } }
        public override Color MenuItemSelectedGradientBegin { get { return Color.FromArgb(210, 238, 218); } }
        public override Color MenuItemSelectedGradientEnd { get { return Color.FromArgb(198, 232, 208); } }
        public override Color MenuItemBorder { get { return Theme.GreenDark; } }
        public override Color MenuBorder { get { return Theme.GreenDark; } }
        public override Color MenuItemPressedGradientBegin { get { return Color.FromArgb(198, 232, 208); } }
        public override Color MenuItemPressedGradientEnd { get { return Color.FromArgb(198, 232, 208); } }
    }
}
