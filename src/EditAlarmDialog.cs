/*
 * Modal form that edits one AlarmItem in place: hour, minute, enabled flag, ringtone path and ring
 * mode with its seconds count. The constructor fills the controls from the item, clamping ring
 * values into range, and only the OK button calls Save to copy the control values back. Cancelling
 * or closing by other means leaves the item unchanged, and the caller can tell the two apart by
 * the OK dialog result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SmallAlarmClock
{
    // ==========================================
    // 编辑闹钟对话框
    // ==========================================
    public class EditAlarmDialog : Form
    {
        /// <summary>
        /// The caller's object, not a copy; Save changes it directly.
        /// </summary>
        private AlarmItem alarm;
        private NumericUpDown numHour, numMinute;
        private CheckBox chkEnabled;
        private TextBox txtRingtone;
        private ComboBox cmbRingMode;
        private NumericUpDown numRingSeconds;
        private Button btnBrowse, btnOk, btnCancel;

        public EditAlarmDialog(AlarmItem a)
        {
            alarm = a;
            Text = "编辑闹钟"; Size = new Size(560, 500); MinimumSize = new Size(520, 440);
            StartPosition = FormStartPosition.CenterParent; FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false;
            BackColor = UiTheme.FormBack;
            Padding = new Padding(16);

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 6, Padding = new Padding(10) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            // Row 4 is the only percentage row, so it takes any extra height and keeps the button
            // row pinned to the bottom.
            for (int r = 0; r < 6; r++)
                table.RowStyles.Add(r == 4 ? new RowStyle(SizeType.Percent, 100f) : new RowStyle(SizeType.AutoSize));

            int row = 0;
            table.Controls.Add(new Label { Text = "时：", AutoSize = true, TextAlign = ContentAlignment.MiddleRight }, 0, row);
            // Minimum and Maximum are set before Value in the initializer, so an alarm hour
            // outside 0–23 (or a minute outside 0–59 below) is rejected by the control rather than
            // shown.
            numHour = new NumericUpDown { Minimum = 0, Maximum = 23, Value = alarm.Hour, Width = 72 };
            numMinute = new NumericUpDown { Minimum = 0, Maximum = 59, Value = alarm.Minute, Width = 72 };
            var lblMinute = new Label { Text = "分：", AutoSize = true, TextAlign = ContentAlignment.MiddleRight, Margin = new Padding(12, 0, 0, 0) };
            var timePanel = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, WrapContents = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            timePanel.Controls.Add(numHour);
            timePanel.Controls.Add(lblMinute);
            timePanel.Controls.Add(numMinute);
            table.Controls.Add(timePanel, 1, row);
            row++;

            table.Controls.Add(new Label { Text = "启用：", AutoSize = true, TextAlign = ContentAlignment.MiddleRight }, 0, row);
            chkEnabled = new CheckBox { Text = "启用", AutoSize = true, Checked = alarm.Enabled };
            table.Controls.Add(chkEnabled, 1, row);
            row++;

            table.Controls.Add(new Label { Text = "铃声：", AutoSize = true, TextAlign = ContentAlignment.MiddleRight }, 0, row);
            txtRingtone = new TextBox { Text = alarm.Ringtone ?? "", Dock = DockStyle.Fill, Margin = new Padding(0, 0, 8, 0) };
            table.Controls.Add(txtRingtone, 1, row);
            btnBrowse = new Button { Text = "浏览" }; btnBrowse.Click += (s, e) => { BrowseRingtone(); };
            table.Controls.Add(btnBrowse, 2, row);
            row++;

            table.Controls.Add(new Label { Text = "响铃时长：", AutoSize = true, TextAlign = ContentAlignment.MiddleRight }, 0, row);
            var ringPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, WrapContents = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Fill };
            cmbRingMode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 130 };
            cmbRingMode.Items.AddRange(new object[] { "持续指定秒数", "播完整首音频", "只播放一次" });
            // Stored modes outside 0–2 are clamped to the nearest entry, e.g. 5 becomes 2 and -1
            // becomes 0; OK then saves the clamped value.
            cmbRingMode.SelectedIndex = Math.Min(2, Math.Max(0, alarm.RingMode));
            // Clamped to the control's 1–3600 range, e.g. a stored 0 shows as 1 and is saved as 1
            // on OK.
            numRingSeconds = new NumericUpDown { Minimum = 1, Maximum = 3600, Value = Math.Min(3600, Math.Max(1, alarm.RingSeconds)), Width = 72 };
            var lblSec = new Label { Text = "秒（循环播放）", AutoSize = true, Margin = new Padding(6, 6, 0, 0) };
            // The seconds box only matters for mode 0 (play for a set time), so it is disabled and
            // its label greyed for the other two modes.
            Action updateSecEnabled = () =>
            {
                bool on = cmbRingMode.SelectedIndex == 0;
                numRingSeconds.Enabled = on;
                lblSec.ForeColor = on ? SystemColors.ControlText : SystemColors.GrayText;
            };
            cmbRingMode.SelectedIndexChanged += (s, e) => { updateSecEnabled(); };
            ringPanel.Controls.Add(cmbRingMode);
            ringPanel.Controls.Add(numRingSeconds);
            ringPanel.Controls.Add(lblSec);
            // Run once by hand because setting SelectedIndex above happened before the handler was
            // attached.
            updateSecEnabled();
            table.Controls.Add(ringPanel, 1, row);
            row++;

            // Empty filler for the stretching row 4.
            table.Controls.Add(new Label(), 0, row);
            row++;

            var btnPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, WrapContents = false, Dock = DockStyle.Fill, Margin = new Padding(0, 16, 0, 0) };
            // Save runs before DialogResult is set, so the caller sees OK only after the item has
            // been updated.
            btnOk = new Button { Text = "确定" }; btnOk.Click += (s, e) => { Save(); DialogResult = DialogResult.OK; Close(); };
            btnCancel = new Button { Text = "取消" }; btnCancel.Click += (s, e) => { Close(); };
            // With right-to-left flow the first control added sits rightmost, so Cancel ends up to
            // the right of OK.
            btnPanel.Controls.Add(btnCancel); btnPanel.Controls.Add(btnOk);
            table.Controls.Add(btnPanel, 0, row);
            table.SetColumnSpan(btnPanel, 3);
            Controls.Add(table);
            UiTheme.Apply(this);
        }

        private void BrowseRingtone()
        {
            using (var dlg = new OpenFileDialog())
            {
                // Offers common audio types plus all files; choosing a file replaces the text box
                // contents, and cancelling leaves them as they were.
                dlg.Filter = "音频文件 (*.mp3;*.wav;*.ogg)|*.mp3;*.wav;*.ogg|MP3文件 (*.mp3)|*.mp3|所有文件 (*.*)|*.*";
                if (dlg.ShowDialog() == DialogResult.OK) { txtRingtone.Text = dlg.FileName; }
            }
        }

        private void Save()
        {
            alarm.Hour = (int)numHour.Value;
            alarm.Minute = (int)numMinute.Value;
            alarm.Enabled = chkEnabled.Checked;
            // An empty box becomes null, meaning the default ringtone; text made only of spaces is
            // kept as written, and the path is not checked for existence.
            alarm.Ringtone = string.IsNullOrEmpty(txtRingtone.Text) ? null : txtRingtone.Text;
            // The list index is the stored mode: 0 is timed, 1 plays the whole file, 2 plays once.
            alarm.RingMode = cmbRingMode.SelectedIndex;
            alarm.RingSeconds = (int)numRingSeconds.Value;
        }
    }
}
