/*
 * Edits the eye-rest reminder: whether it is on, the interval in minutes, an optional sound file
 * and how many times to play it. The constructor seeds the controls from the MainForm's eyeProtect
 * fields. Browse only fills the path box. OK passes everything to main in one call to
 * SetEyeProtectSettings and then saves the config, while Cancel closes without touching main.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SmallAlarmClock
{
    public class EyeProtectDialog : Form
    {
        /// <summary>
        /// The clock form that supplies the starting values and receives the settings on OK.
        /// </summary>
        private MainForm main;
        private CheckBox chkEnable;
        private NumericUpDown numInterval;
        private TextBox txtRingtone;
        private Button btnBrowse;
        private NumericUpDown numPlayTimes;
        private Button btnOk, btnCancel;

        /// <summary>
        /// Builds a four-row layout of reminder group, sound group, empty stretch row and button
        /// bar, with each control seeded from main.
        /// </summary>
        public EyeProtectDialog(MainForm parent)
        {
            main = parent;
            this.Text = "护眼设置";
            this.Size = new Size(680, 500);
            this.MinimumSize = new Size(680, 500);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.BackColor = UiTheme.FormBack;
            this.Padding = new Padding(20);

            var mainLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 4,
                Padding = new Padding(10)
            };
            mainLayout.RowStyles.Clear();
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 130));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 160));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60));

            // 提醒设置
            var grpReminder = new GroupBox
            {
                Text = "提醒设置",
                Dock = DockStyle.Fill,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                Padding = new Padding(8)
            };

            var tableReminder = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 2,
                Padding = new Padding(5)
            };
            tableReminder.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableReminder.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tableReminder.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableReminder.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            tableReminder.Controls.Add(new Label { Text = "启用护眼：", AutoSize = true, TextAlign = ContentAlignment.MiddleRight, Font = new Font("Microsoft YaHei", 9) }, 0, 0);

            chkEnable = new CheckBox
            {
                Text = "启用",
                AutoSize = true,
                Checked = main.eyeProtectEnabled
            };
            tableReminder.Controls.Add(chkEnable, 1, 0);

            tableReminder.Controls.Add(new Label { Text = "间隔（分钟）：", AutoSize = true, TextAlign = ContentAlignment.MiddleRight, Font = new Font("Microsoft YaHei", 9) }, 0, 1);
            var flowInterval = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, WrapContents = false, Dock = DockStyle.Fill };
            // NumericUpDown throws if Value is outside Minimum..Maximum, so
            // main.eyeProtectInterval must already be between 1 and 120.
            numInterval = new NumericUpDown
            {
                Minimum = 1,
                Maximum = 120,
                Value = main.eyeProtectInterval,
                Width = 80
            };
            flowInterval.Controls.Add(numInterval);
            flowInterval.Controls.Add(new Label { Text = "（1~120 分钟）", AutoSize = true, ForeColor = Color.Gray, Font = new Font("Microsoft YaHei", 8) });
            tableReminder.Controls.Add(flowInterval, 1, 1);

            grpReminder.Controls.Add(tableReminder);
            mainLayout.Controls.Add(grpReminder, 0, 0);

            // 铃声设置
            var grpRingtone = new GroupBox
            {
                Text = "铃声设置",
                Dock = DockStyle.Fill,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                Padding = new Padding(8)
            };

            var flowRingtone = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                Dock = DockStyle.Fill,
                Padding = new Padding(5)
            };

            var flowRingtonePath = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, WrapContents = false, AutoSize = true };
            var lblRingtone = new Label { Text = "提示铃声：", AutoSize = true, TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Microsoft YaHei", 9), Width = 140 };
            txtRingtone = new TextBox
            {
                Width = 300,
                Text = main.eyeProtectRingtone ?? ""
            };
            btnBrowse = new Button
            {
                Text = "浏览",
                Size = new Size(70, 32)
            };
            btnBrowse.Click += (s, e) => BrowseRingtone();
            flowRingtonePath.Controls.Add(lblRingtone);
            flowRingtonePath.Controls.Add(txtRingtone);
            flowRingtonePath.Controls.Add(btnBrowse);
            flowRingtone.Controls.Add(flowRingtonePath);

            // The 140-pixel left padding lines the play-count row up under the text box, past the
            // 140-wide label in the row above.
            var flowPlayTimes = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, WrapContents = false, AutoSize = true, Padding = new Padding(140, 0, 0, 0) };
            var lblTimes = new Label { Text = "播放次数：", AutoSize = true, TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Microsoft YaHei", 9) };
            // A count of 0 means no sound, as the hint label says. main.eyeProtectPlayTimes must
            // lie between 0 and 10 or setting Value throws.
            numPlayTimes = new NumericUpDown
            {
                Minimum = 0,
                Maximum = 10,
                Value = main.eyeProtectPlayTimes,
                Width = 60
            };
            flowPlayTimes.Controls.Add(lblTimes);
            flowPlayTimes.Controls.Add(numPlayTimes);
            flowPlayTimes.Controls.Add(new Label { Text = "（0 表示不播放）", AutoSize = true, ForeColor = Color.Gray, Font = new Font("Microsoft YaHei", 8) });
            flowRingtone.Controls.Add(flowPlayTimes);

            grpRingtone.Controls.Add(flowRingtone);
            mainLayout.Controls.Add(grpRingtone, 0, 1);

            var panelSpace = new Panel();
            mainLayout.Controls.Add(panelSpace, 0, 2);

            // 按钮栏
            var flowBtn = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.RightToLeft,
                Dock = DockStyle.Fill,
                Padding = new Padding(5)
            };

            btnOk = new Button
            {
                Text = "确定",
                Size = new Size(100, 34)
            };
            // The settings are applied and saved before the dialog reports OK and closes.
            btnOk.Click += (s, e) => { ApplyChanges(); DialogResult = DialogResult.OK; Close(); };

            btnCancel = new Button
            {
                Text = "取消",
                Size = new Size(100, 34)
            };
            btnCancel.Click += (s, e) => Close();

            flowBtn.Controls.Add(btnOk);
            flowBtn.Controls.Add(btnCancel);
            mainLayout.Controls.Add(flowBtn, 0, 3);

            this.Controls.Add(mainLayout);

            // 统一应用主题
            UiTheme.Apply(this);
        }

        /// <summary>
        /// Lets the user pick a file through a three-entry filter: common audio types, MP3 only, or
        /// any file. Only the text box changes here; nothing reaches main until OK.
        /// </summary>
        private void BrowseRingtone()
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.Filter = "音频文件 (*.mp3;*.wav;*.ogg)|*.mp3;*.wav;*.ogg|MP3文件 (*.mp3)|*.mp3|所有文件 (*.*)|*.*";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    txtRingtone.Text = ofd.FileName;
                }
            }
        }

        private void ApplyChanges()
        {
            // An empty box becomes null. Any other text is passed through unchecked, so the path
            // is not tested for existence here.
            string ringtone = string.IsNullOrEmpty(txtRingtone.Text) ? null : txtRingtone.Text;
            int times = (int)numPlayTimes.Value;
            // A play count of 0 clears the sound path. For example, count 0 with "a.wav" in the
            // box is sent as a null path with count 1, while count 3 with the same box is sent as
            // "a.wav" with 3. A count of 0 never reaches main; a cleared path marks silence
            // instead.
            if (times == 0)
            {
                ringtone = null;
            }

            main.SetEyeProtectSettings(
                chkEnable.Checked,
                (int)numInterval.Value,
                ringtone,
                times > 0 ? times : 1
            );

            // Saving comes after SetEyeProtectSettings, so the stored config holds the values just
            // applied.
            main.SaveConfig(); // 确保配置保存
        }
    }
}
