/*
 * Lets the user edit the clock's appearance (time and background colour, font size, background
 * alpha, and the seconds, date and transparent-background switches) by reading and writing fields
 * on the MainForm it is given. The constructor fills every control from those fields. Colour
 * pickers write a chosen colour straight into main as soon as it is picked. Preview, Reset and OK
 * copy the sliders and checkboxes into main and call ApplyAppearance. Only OK also calls
 * SaveConfig, and Cancel just closes without restoring anything already written to main.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SmallAlarmClock
{
    public class AppearanceDialog : Form
    {
        /// <summary>
        /// The clock form this dialog edits. It is read throughout the constructor, so it must be
        /// non-null before any control is built.
        /// </summary>
        private MainForm main;
        private Button btnTimeColor, btnBgColor;
        private Label previewTime, previewBg;
        private TrackBar trackAlpha;
        private TrackBar trackFont;
        private Label lblAlpha, lblFont;
        private CheckBox chkShowSeconds, chkShowDate, chkTransparentBg;
        private Button btnPreview;
        private Button btnOk, btnCancel, btnReset;

        /// <summary>
        /// Builds a five-row vertical layout: colours, size and alpha, display switches, an empty
        /// stretch row, and the button bar. Each control starts from main's current values.
        /// </summary>
        public AppearanceDialog(MainForm parent)
        {
            main = parent;
            this.Text = "外观设置";
            this.Size = new Size(680, 700);
            this.MinimumSize = new Size(680, 700);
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
                RowCount = 5,
                Padding = new Padding(10)
            };
            mainLayout.RowStyles.Clear();
            // The first three rows have fixed pixel heights (180, 180, 120) and the button row is
            // fixed at 60. Row 3 is the only Percent row, so it takes all leftover height and
            // keeps the buttons pinned to the bottom.
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 180));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 180));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 120));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 60));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60));

            var grpColor = new GroupBox
            {
                Text = "颜色设置",
                Dock = DockStyle.Fill,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                Padding = new Padding(8)
            };

            var tableColor = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 2,
                Padding = new Padding(5)
            };
            tableColor.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableColor.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 120));
            tableColor.RowStyles.Add(new RowStyle(SizeType.Absolute, 80));
            tableColor.RowStyles.Add(new RowStyle(SizeType.AutoSize, 80));

            tableColor.Controls.Add(new Label { Text = "时间颜色：", AutoSize = true, TextAlign = ContentAlignment.MiddleRight, Font = new Font("Microsoft YaHei", 9) }, 0, 0);
            var flowTime = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, WrapContents = false };
            btnTimeColor = new Button { Text = "选择", Size = new Size(70, 32) };
            btnTimeColor.Click += (s, e) => ChooseTimeColor();
            // The swatch label shows the colour as its BackColor. ChooseTimeColor repaints it
            // whenever a new colour is picked.
            previewTime = new Label { BorderStyle = BorderStyle.FixedSingle, Size = new Size(50, 32), BackColor = main.timeColor };
            flowTime.Controls.Add(btnTimeColor);
            flowTime.Controls.Add(previewTime);
            tableColor.Controls.Add(flowTime, 1, 0);

            tableColor.Controls.Add(new Label { Text = "背景颜色：", AutoSize = true, TextAlign = ContentAlignment.MiddleRight, Font = new Font("Microsoft YaHei", 9) }, 0, 1);
            var flowBg = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, WrapContents = false };
            btnBgColor = new Button { Text = "选择", Size = new Size(70, 32) };
            btnBgColor.Click += (s, e) => ChooseBgColor();
            previewBg = new Label { BorderStyle = BorderStyle.FixedSingle, Size = new Size(50, 32), BackColor = main.bgColor };
            flowBg.Controls.Add(btnBgColor);
            flowBg.Controls.Add(previewBg);
            tableColor.Controls.Add(flowBg, 1, 1);

            grpColor.Controls.Add(tableColor);
            mainLayout.Controls.Add(grpColor, 0, 0);

            var grpSize = new GroupBox
            {
                Text = "尺寸与透明度",
                Dock = DockStyle.Fill,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                Padding = new Padding(8)
            };

            var tableSize = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 2,
                Padding = new Padding(5)
            };
            tableSize.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableSize.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 150));
            tableSize.RowStyles.Add(new RowStyle(SizeType.Absolute, 80));
            tableSize.RowStyles.Add(new RowStyle(SizeType.AutoSize, 80));

            tableSize.Controls.Add(new Label { Text = "字体大小：", AutoSize = true, TextAlign = ContentAlignment.MiddleRight, Font = new Font("Microsoft YaHei", 9) }, 0, 0);
            var flowFont = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, WrapContents = false };
            // The slider range is 20 to 120. TrackBar throws if Value is set outside
            // Minimum..Maximum, so main.fontSize must already lie in that range.
            trackFont = new TrackBar
            {
                Minimum = 20,
                Maximum = 120,
                Value = main.fontSize,
                TickFrequency = 5,
                Size = new Size(150, 30)
            };
            // The label's text is set by hand here because the ValueChanged handler that keeps it
            // in sync is attached only at the end of the constructor.
            lblFont = new Label
            {
                Text = main.fontSize.ToString(),
                AutoSize = false,
                Width = 45,
                TextAlign = ContentAlignment.MiddleCenter
            };
            flowFont.Controls.Add(trackFont);
            flowFont.Controls.Add(lblFont);
            tableSize.Controls.Add(flowFont, 1, 0);

            tableSize.Controls.Add(new Label { Text = "背景透明度：", AutoSize = true, TextAlign = ContentAlignment.MiddleRight, Font = new Font("Microsoft YaHei", 9) }, 0, 1);
            var flowAlpha = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, WrapContents = false };
            // The alpha slider covers the full byte range, 0 to 255, so main.bgAlpha must be
            // inside it or setting Value throws.
            trackAlpha = new TrackBar
            {
                Minimum = 0,
                Maximum = 255,
                Value = main.bgAlpha,
                TickFrequency = 10,
                Size = new Size(150, 30)
            };
            lblAlpha = new Label
            {
                Text = main.bgAlpha.ToString(),
                AutoSize = false,
                Width = 45,
                TextAlign = ContentAlignment.MiddleCenter
            };
            flowAlpha.Controls.Add(trackAlpha);
            flowAlpha.Controls.Add(lblAlpha);
            tableSize.Controls.Add(flowAlpha, 1, 1);

            grpSize.Controls.Add(tableSize);
            mainLayout.Controls.Add(grpSize, 0, 1);

            var grpDisplay = new GroupBox
            {
                Text = "显示选项",
                Dock = DockStyle.Fill,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                Padding = new Padding(8)
            };

            var flowDisplay = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Dock = DockStyle.Fill,
                Padding = new Padding(5)
            };

            chkShowSeconds = new CheckBox
            {
                Text = "显示秒",
                AutoSize = true,
                Checked = main.showSeconds
            };

            chkShowDate = new CheckBox
            {
                Text = "显示日期",
                AutoSize = true,
                Checked = main.showDate
            };

            chkTransparentBg = new CheckBox
            {
                Text = "无背景颜色（透明）",
                AutoSize = true,
                Checked = main.transparentBg
            };

            flowDisplay.Controls.Add(chkShowSeconds);
            flowDisplay.Controls.Add(chkShowDate);
            flowDisplay.Controls.Add(chkTransparentBg);

            grpDisplay.Controls.Add(flowDisplay);
            mainLayout.Controls.Add(grpDisplay, 0, 2);

            // The empty panel fills the Percent row so the spare height has an occupant.
            var panelSpace = new Panel();
            mainLayout.Controls.Add(panelSpace, 0, 3);

            // With RightToLeft flow, the first button added sits at the far right. The bar
            // therefore reads, from right to left: OK, Cancel, Preview, Reset.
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
            // ApplyChanges runs before DialogResult is set and the form closes, so main is updated
            // and saved while the dialog's controls still hold the user's values.
            btnOk.Click += (s, e) => { ApplyChanges(); DialogResult = DialogResult.OK; Close(); };

            btnCancel = new Button
            {
                Text = "取消",
                Size = new Size(100, 34)
            };
            // Cancel only closes. Colours picked, and values pushed by Preview or Reset, have
            // already been written to main and stay there.
            btnCancel.Click += (s, e) => Close();

            btnPreview = new Button
            {
                Text = "预览",
                Size = new Size(100, 34)
            };
            btnPreview.Click += (s, e) => ApplyPreview();

            btnReset = new Button
            {
                Text = "恢复默认",
                Size = new Size(100, 34)
            };
            btnReset.Click += (s, e) => ResetDefault();

            flowBtn.Controls.Add(btnOk);
            flowBtn.Controls.Add(btnCancel);
            flowBtn.Controls.Add(btnPreview);
            flowBtn.Controls.Add(btnReset);
            mainLayout.Controls.Add(flowBtn, 0, 4);

            this.Controls.Add(mainLayout);

            // 统一应用主题
            UiTheme.Apply(this);

            // These handlers are wired after every Value has been set, so building the dialog does
            // not fire them. From here on, each slider move, including the ones made in
            // ResetDefault, rewrites its number label.
            trackAlpha.ValueChanged += (s, e) => lblAlpha.Text = trackAlpha.Value.ToString();
            trackFont.ValueChanged += (s, e) => lblFont.Text = trackFont.Value.ToString();
        }

        /// <summary>
        /// Copies slider and checkbox values into main and redraws the clock through
        /// ApplyAppearance without saving. Colours are not copied here because the pickers have
        /// already stored them in main.
        /// </summary>
        private void ApplyPreview()
        {
            main.bgAlpha = trackAlpha.Value;
            main.fontSize = trackFont.Value;
            main.showSeconds = chkShowSeconds.Checked;
            main.showDate = chkShowDate.Checked;
            main.transparentBg = chkTransparentBg.Checked;
            main.ApplyAppearance();
        }

        /// <summary>
        /// Opens a colour picker seeded with the current time colour. On OK it stores the pick in
        /// main.timeColor at once and repaints the swatch. The clock shows the new colour only at
        /// the next ApplyAppearance, from Preview, Reset or OK.
        /// </summary>
        private void ChooseTimeColor()
        {
            using (var cd = new ColorDialog { Color = main.timeColor })
            {
                if (cd.ShowDialog() == DialogResult.OK)
                {
                    main.timeColor = cd.Color;
                    previewTime.BackColor = cd.Color;
                }
            }
        }

        /// <summary>
        /// Same flow as ChooseTimeColor, but for main.bgColor and its swatch. Closing the picker
        /// any other way leaves both unchanged.
        /// </summary>
        private void ChooseBgColor()
        {
            using (var cd = new ColorDialog { Color = main.bgColor })
            {
                if (cd.ShowDialog() == DialogResult.OK)
                {
                    main.bgColor = cd.Color;
                    previewBg.BackColor = cd.Color;
                }
            }
        }

        /// <summary>
        /// Writes fixed defaults into main, for example alpha 180, font size 52 and seconds and
        /// date shown. It then moves every control to match and redraws through ApplyPreview.
        /// Nothing is saved until OK is pressed.
        /// </summary>
        private void ResetDefault()
        {
            main.timeColor = Color.FromArgb(233, 69, 96);
            main.bgColor = Color.FromArgb(20, 20, 40);
            main.bgAlpha = 180;
            main.fontSize = 52;
            main.showSeconds = true;
            main.showDate = true;
            main.transparentBg = false;

            previewTime.BackColor = main.timeColor;
            previewBg.BackColor = main.bgColor;
            trackAlpha.Value = main.bgAlpha;
            trackFont.Value = main.fontSize;
            lblAlpha.Text = main.bgAlpha.ToString();
            lblFont.Text = main.fontSize.ToString();
            chkShowSeconds.Checked = true;
            chkShowDate.Checked = true;
            chkTransparentBg.Checked = false;

            // The controls must be synced before this call, because ApplyPreview reads the sliders
            // and checkboxes back into main. If they were still at the old values, it would copy
            // those over the defaults just set.
            ApplyPreview();
        }

        /// <summary>
        /// Same copy as ApplyPreview, followed by SaveConfig. This is the only path in this dialog
        /// that saves.
        /// </summary>
        private void ApplyChanges()
        {
            main.bgAlpha = trackAlpha.Value;
            main.fontSize = trackFont.Value;
            main.showSeconds = chkShowSeconds.Checked;
            main.showDate = chkShowDate.Checked;
            main.transparentBg = chkTransparentBg.Checked;
            main.ApplyAppearance();
            main.SaveConfig(); // 确保配置保存
        }
    }
}
