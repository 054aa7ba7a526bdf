/*
 * Shows a fixed-size dialog that checks for a newer version in the background as soon as it loads,
 * then lets the user download and apply it. The Load handler calls Updater.GetVersionInfo on a
 * pool thread and marshals the outcome back through Invoke into ShowResult or ShowError. A single
 * button serves two roles chosen by its Tag: "close" closes the dialog, while "update" starts
 * Updater.DownloadFile into a temp zip. Download progress and completion also arrive through
 * Invoke, and on success Updater.ApplyUpdate gets the zip and the owning MainForm. latestUrl
 * carries the download address from the check to the button click.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SmallAlarmClock
{
    public class UpdateForm : Form
    {
        /// <summary>
        /// Owning window, handed to Updater.ApplyUpdate when an update is applied.
        /// </summary>
        private readonly MainForm main;
        private Label lblCurrent, lblStatus;
        private TextBox txtNotes;
        private ProgressBar progress;
        private Button btnAction;
        /// <summary>
        /// Set by ShowResult; if the check failed it stays empty, but ShowError then sets the
        /// button to close, so it is never downloaded.
        /// </summary>
        private string latestUrl = "";

        public UpdateForm(MainForm m)
        {
            main = m;
            Text = "软件更新";
            Size = new Size(460, 320); MinimumSize = new Size(460, 320);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            Padding = new Padding(18);

            // Five rows: the version and status labels sized to their content, notes filling the
            // remaining height, a 22-pixel progress row and a 44-pixel button row.
            var panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5, Padding = new Padding(4) };
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 22));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));

            lblCurrent = new Label { Text = "当前版本：v1.0.9", AutoSize = true,
                Font = new Font("Microsoft YaHei", 9.5F), ForeColor = UiTheme.Muted };
            panel.Controls.Add(lblCurrent, 0, 0);
            lblStatus = new Label { Text = "正在检查更新…", AutoSize = true,
                Font = new Font("Microsoft YaHei", 11, FontStyle.Bold), ForeColor = UiTheme.TextColor };
            panel.Controls.Add(lblStatus, 0, 1);
            txtNotes = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical,
                Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White,
                Font = new Font("Microsoft YaHei", 9.5F), ForeColor = UiTheme.TextColor, Text = "" };
            panel.Controls.Add(txtNotes, 0, 2);
            progress = new ProgressBar { Dock = DockStyle.Fill, Visible = false, Style = ProgressBarStyle.Continuous };
            panel.Controls.Add(progress, 0, 3);
            var btnRow = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, Padding = new Padding(0) };
            // Starts disabled so nothing can be clicked before the check finishes; the Tag, not
            // the Text, decides what OnAction does.
            btnAction = new Button { Text = "关闭", Size = new Size(110, 36), Enabled = false, Tag = "close" };
            btnAction.Click += (s, e) => OnAction();
            btnRow.Controls.Add(btnAction);
            panel.Controls.Add(btnRow, 0, 4);
            Controls.Add(panel);
            UiTheme.Apply(this);

            // Checking runs on a pool thread so the dialog stays responsive; Invoke is required
            // because the controls may only be touched from the thread that created them.
            Load += (s, e) =>
            {
                Task.Run(() =>
                {
                    try
                    {
                        var info = Updater.GetVersionInfo();
                        this.Invoke((Action)(() => ShowResult(info)));
                    }
                    catch (Exception ex)
                    {
                        this.Invoke((Action)(() => ShowError(ex.Message)));
                    }
                });
            };
        }

        private void ShowResult(VersionInfo info)
        {
            latestUrl = info.Url;
            // Compared against the same version literal shown in lblCurrent and in the up-to-date
            // message, so all three must change together.
            if (Updater.IsNewer(info.Version, "1.0.9"))
            {
                lblStatus.Text = "发现新版本 v" + info.Version;
                // Falls back to a default message when the server sends no notes.
                txtNotes.Text = string.IsNullOrWhiteSpace(info.Notes) ? "包含功能优化与默认铃声等资源更新，建议更新。" : info.Notes;
                btnAction.Text = "立即更新";
                btnAction.Tag = "update";
            }
            else
            {
                lblStatus.Text = "已是最新版本 v1.0.9";
                txtNotes.Text = string.IsNullOrWhiteSpace(info.Notes) ? "您当前使用的就是最新版本。" : info.Notes;
                btnAction.Text = "关闭";
                btnAction.Tag = "close";
            }
            // Re-enabled only after the status text and Tag agree, here or in ShowError.
            btnAction.Enabled = true;
        }

        private void ShowError(string msg)
        {
            lblStatus.Text = "检查更新失败";
            txtNotes.Text = msg;
            btnAction.Text = "关闭";
            btnAction.Tag = "close";
            btnAction.Enabled = true;
        }

        private void OnAction()
        {
            // Tag holds a string, so the cast makes == compare string contents rather than
            // references.
            if ((string)btnAction.Tag == "close") { Close(); return; }
            // Disabled so a second click cannot start a parallel download into the same temp path.
            btnAction.Enabled = false;
            progress.Visible = true;
            lblStatus.Text = "正在下载更新…";
            // The same path in the temp folder is used for every download.
            string zip = Path.Combine(Path.GetTempPath(), "MySmallClock_update.zip");
            // Progress values go straight into the bar, whose default range is 0 to 100; the
            // completion callback treats a null error as success.
            Updater.DownloadFile(latestUrl, zip,
                p => { if (!IsDisposed) this.Invoke((Action)(() => progress.Value = p)); },
                err =>
                {
                    // Skips the UI update if the dialog was closed during the download.
                    if (IsDisposed) return;
                    this.Invoke((Action)(() =>
                    {
                        if (err != null)
                        {
                            lblStatus.Text = "下载失败";
                            txtNotes.Text = err.Message;
                            btnAction.Text = "关闭";
                            btnAction.Tag = "close";
                            btnAction.Enabled = true;
                            return;
                        }
                        lblStatus.Text = "正在应用更新…";
                        try
                        {
                            // Runs on the UI thread inside Invoke; only a failure resets the
                            // button, so after a successful apply it stays disabled.
                            Updater.ApplyUpdate(zip, main);
                        }
                        catch (Exception ex)
                        {
                            lblStatus.Text = "更新失败";
                            txtNotes.Text = ex.Message;
                            btnAction.Text = "关闭";
                            btnAction.Tag = "close";
                            btnAction.Enabled = true;
                        }
                    }));
                });
        }
    }
}
