/*
 * Shared colours and fonts for the dialogs and the context menu. Apply styles a root control, then
 * walks its children recursively and restyles each one by type. StyleButton gives a button either
 * the accent look or a neutral look, chosen from words in its caption. ModernMenuRenderer and
 * ModernMenuColorTable draw the menu with accent-coloured hover items, white backgrounds and a
 * single thin separator line.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SmallAlarmClock
{
    // ==========================================
    // 原生 UI 主题
    // ==========================================
    public static class UiTheme
    {
        /// <summary>
        /// Accent has the same value as MainForm's default time colour. These are mutable static
        /// fields, and the colour table reads them on every access.
        /// </summary>
        public static Color Accent = Color.FromArgb(233, 69, 96);
        public static Color AccentDark = Color.FromArgb(199, 52, 78);
        public static Color AccentSoft = Color.FromArgb(245, 226, 231);
        public static Color FormBack = Color.FromArgb(242, 244, 248);
        public static Color CardBack = Color.White;
        public static Color TextColor = Color.FromArgb(45, 48, 56);
        public static Color Muted = Color.FromArgb(128, 132, 144);
        public static Font DefaultFont = new Font("Microsoft YaHei", 9.5f);
        public static Font TitleFont = new Font("Microsoft YaHei", 11f, FontStyle.Bold);
        public static Font ButtonFont = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold);

        /// <summary>
        /// ApplyRecursive visits only children, so the root gets just these three settings and no
        /// type-specific style.
        /// </summary>
        public static void Apply(Control root)
        {
            root.BackColor = FormBack;
            root.ForeColor = TextColor;
            root.Font = DefaultFont;
            ApplyRecursive(root);
        }

        private static void ApplyRecursive(Control parent)
        {
            // Each type check is a separate if, and the recursion reaches controls nested inside
            // group boxes and panels.
            foreach (Control c in parent.Controls)
            {
                var btn = c as Button;
                if (btn != null)
                {
                    StyleButton(btn);
                }
                var gb = c as GroupBox;
                if (gb != null)
                {
                    gb.BackColor = CardBack;
                    gb.ForeColor = Accent;
                    gb.Font = TitleFont;
                }
                var tb = c as TextBox;
                if (tb != null)
                {
                    tb.BorderStyle = BorderStyle.FixedSingle;
                    tb.BackColor = Color.White;
                    tb.Font = DefaultFont;
                }
                var num = c as NumericUpDown;
                if (num != null)
                {
                    num.Font = DefaultFont;
                    num.BorderStyle = BorderStyle.FixedSingle;
                }
                var chk = c as CheckBox;
                if (chk != null)
                {
                    chk.Font = DefaultFont;
                    chk.ForeColor = TextColor;
                }
                var lbl = c as Label;
                if (lbl != null)
                {
                    // A label left at Color.Gray stays secondary by taking Muted; every other
                    // label colour is replaced with TextColor.
                    if (lbl.ForeColor == Color.Gray) lbl.ForeColor = Muted;
                    else lbl.ForeColor = TextColor;
                    // Labels of 11pt or more keep their font, so larger headings stay large.
                    if (lbl.Font.Size < 11f) lbl.Font = DefaultFont;
                }
                var lv = c as ListView;
                if (lv != null)
                {
                    lv.Font = DefaultFont;
                    lv.GridLines = true;
                    lv.FullRowSelect = true;
                    lv.HeaderStyle = ColumnHeaderStyle.Nonclickable;
                    lv.BorderStyle = BorderStyle.FixedSingle;
                }
                // Layout containers become transparent so the form or group-box background shows
                // through.
                if (c is FlowLayoutPanel || c is TableLayoutPanel || c is Panel)
                {
                    c.BackColor = Color.Transparent;
                }
                if (c.Controls.Count > 0) ApplyRecursive(c);
            }
        }

        public static void StyleButton(Button btn)
        {
            // Primary means the caption contains any of six words (confirm, save, update, apply,
            // immediately, exit); matching is by substring, so a caption like 立即更新 also counts.
            bool primary = btn.Text.Contains("确定") || btn.Text.Contains("保存") || btn.Text.Contains("更新") ||
                           btn.Text.Contains("应用") || btn.Text.Contains("立即") || btn.Text.Contains("退出");
            btn.FlatStyle = FlatStyle.Flat;
            btn.FlatAppearance.BorderSize = 0;
            btn.Font = ButtonFont;
            btn.Cursor = Cursors.Hand;
            // AutoSize with a 78×34 minimum lets long captions widen the button while short ones
            // share one size.
            btn.AutoSize = true;
            btn.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            btn.Padding = new Padding(16, 5, 16, 5);
            btn.MinimumSize = new Size(78, 34);
            btn.Margin = new Padding(4, 3, 4, 3);
            if (primary)
            {
                btn.BackColor = Accent;
                btn.ForeColor = Color.White;
                btn.FlatAppearance.MouseOverBackColor = AccentDark;
                btn.FlatAppearance.MouseDownBackColor = AccentDark;
            }
            else
            {
                btn.BackColor = Color.FromArgb(232, 235, 241);
                btn.ForeColor = TextColor;
                btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(221, 225, 233);
                btn.FlatAppearance.MouseDownBackColor = Color.FromArgb(210, 215, 224);
            }
        }
    }

    public class ModernMenuRenderer : ToolStripProfessionalRenderer
    {
        public ModernMenuRenderer() : base(new ModernMenuColorTable()) { }
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // Selected items sit on the accent gradient from the colour table, so their text is
            // switched to white.
            if (e.Item.Selected) e.TextColor = Color.White;
            base.OnRenderItemText(e);
        }
        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            // Draws one light line halfway down the item, inset 4 pixels at each end, in place of
            // the base renderer's separator.
            var r = e.Item.Bounds;
            using (var p = new Pen(Color.FromArgb(228, 230, 236)))
            {
                int mid = r.Height / 2;
                e.Graphics.DrawLine(p, r.Left + 4, mid, r.Right - 4, mid);
            }
        }
    }

    /// <summary>
    /// Colours for the professional renderer: selected items get an Accent-to-AccentDark gradient,
    /// and the drop-down and image margin are all white so no side strip shows.
    /// </summary>
    public class ModernMenuColorTable : ProfessionalColorTable
    {
        public override Color MenuItemSelected { get { return UiTheme.Accent; } }
        public override Color MenuItemSelectedGradientBegin { get { return UiTheme.Accent; } }
        public override Color MenuItemSelectedGradientEnd { get { return UiTheme.AccentDark; } }
        public override Color MenuItemBorder { get { return UiTheme.Accent; } }
        public override Color MenuBorder { get { return Color.FromArgb(225, 227, 233); } }
        public override Color ToolStripDropDownBackground { get { return Color.White; } }
        public override Color ImageMarginGradientBegin { get { return Color.White; } }
        public override Color ImageMarginGradientEnd { get { return Color.White; } }
        public override Color ImageMarginGradientMiddle { get { return Color.White; } }
        public override Color SeparatorDark { get { return Color.FromArgb(228, 230, 236); } }
        public override Color SeparatorLight { get { return Color.White; } }
        public override Color ToolStripContentPanelGradientBegin { get { return Color.White; } }
        public override Color ToolStripContentPanelGradientEnd { get { return Color.White; } }
    }
}
