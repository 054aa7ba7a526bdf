/*
 * Shows a fixed information page with a picture on the left and a name label and text block on the
 * right. The picture is loaded when the form's Load event fires. The file head.jpg is used if it
 * can be read; otherwise, or if loading throws, a simple face is drawn in code. A Resize handler
 * keeps the 96-pixel picture centred in its panel.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SmallAlarmClock
{
    public class AboutDialog : Form
    {
        public AboutDialog()
        {
            this.Text = "开发者介绍";
            this.Size = new Size(700, 400);
            this.MinimumSize = new Size(700, 400);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.BackColor = UiTheme.FormBack;
            this.Padding = new Padding(20);

            var mainLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                Padding = new Padding(10)
            };
            // The left column is a fixed 160 pixels for the picture and name, and the right column
            // takes the rest of the width.
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 160));
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            // 左侧头像和名字
            var leftLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2
            };
            leftLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 60));
            leftLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 40));

            var picPanel = new Panel { Dock = DockStyle.Fill };
            var pic = new PictureBox
            {
                Size = new Size(96, 96),
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Color.LightGray,
                Anchor = AnchorStyles.None
            };
            picPanel.Controls.Add(pic);
            // Centres the picture by hand inside a plain Panel. For example, a 150×180 panel puts
            // the 96×96 picture at (27, 42). When the panel is smaller than 96, the values go
            // negative and the picture is clipped evenly on both sides.
            picPanel.Resize += (s, e) =>
            {
                pic.Location = new Point((picPanel.Width - pic.Width) / 2, (picPanel.Height - pic.Height) / 2);
            };
            leftLayout.Controls.Add(picPanel, 0, 0);

            var lName = new Label
            {
                Text = "李 明",
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Microsoft YaHei", 16, FontStyle.Bold),
                AutoSize = true,
                Anchor = AnchorStyles.None
            };
            leftLayout.Controls.Add(lName, 0, 1);

            mainLayout.Controls.Add(leftLayout, 0, 0);

            // 右侧详细信息
            var rightLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2,
                Padding = new Padding(5)
            };
            rightLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 80));
            rightLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 20));

            // The \n breaks split the text into separate lines, with a blank line before the last
            // entry. AutoSize lets the label grow to fit it.
            var lInfo = new Label
            {
                Text = "示例职业学院\n安全工程学院\n安全技术与管理（爆破现场工程师方向）\n\n邮箱：developer@mail.example",
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font("Microsoft YaHei", 10.5f, FontStyle.Regular),
                AutoSize = true,
                Anchor = AnchorStyles.Left
            };
            rightLayout.Controls.Add(lInfo, 0, 0);

            var btnOk = new Button
            {
                Text = "确定",
                Anchor = AnchorStyles.None
            };
            btnOk.Click += (s, e) => Close();
            rightLayout.Controls.Add(btnOk, 0, 1);

            mainLayout.Controls.Add(rightLayout, 1, 0);

            this.Controls.Add(mainLayout);

            // 统一应用主题
            UiTheme.Apply(this);

            // The picture is filled in on Load rather than in the constructor. The relative path
            // "head.jpg" is resolved against the process's current directory.
            this.Load += (s, e) =>
            {
                try
                {
                    if (File.Exists("head.jpg"))
                    {
                        // Image.FromFile throws on a file it cannot decode or read. The catch
                        // below then falls back to the drawn face, so the picture is never left
                        // empty.
                        pic.Image = Image.FromFile("head.jpg");
                    }
                    else
                    {
                        pic.Image = CreateDefaultAvatar();
                    }
                }
                catch
                {
                    pic.Image = CreateDefaultAvatar();
                }
            };
        }

        /// <summary>
        /// Draws a 96×96 placeholder face and returns it; the caller takes ownership of the bitmap.
        /// The 72-pixel head starts at 12, so it sits centred (12 + 72 + 12 = 96).
        /// </summary>
        private Image CreateDefaultAvatar()
        {
            var bmp = new Bitmap(96, 96);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.LightGray);
                g.FillEllipse(Brushes.Gray, 12, 12, 72, 72);
                // The white eyes are 10 pixels wide, at x 30 and 56. The black pupils are 5 pixels
                // wide and set 3 pixels inside each eye.
                g.FillEllipse(Brushes.White, 30, 30, 10, 10);
                g.FillEllipse(Brushes.White, 56, 30, 10, 10);
                g.FillEllipse(Brushes.Black, 33, 33, 5, 5);
                g.FillEllipse(Brushes.Black, 59, 33, 5, 5);
                // An arc from 0 to 180 degrees is the lower half of a 20×12 ellipse, which draws a
                // smile below the eyes.
                using (var pen = new Pen(Brushes.Black, 2)) g.DrawArc(pen, 38, 45, 20, 12, 0, 180);
            }
            return bmp;
        }
    }
}
