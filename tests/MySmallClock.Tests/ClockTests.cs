/*
 * UI tests that create a MainForm with no config file, drive its dialogs through the controls a
 * user would touch, and check the resulting fields, labels and timers. Several tests save the
 * config and then build a second MainForm, checking that the settings come back as if after a
 * restart. The tests share the config file beside the test binaries.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SmallAlarmClock.Tests
{
    public class ClockTests
    {
        [Fact]
        public void StartsWithDefaultsAndTicks()
        {
            using (var main = Ui.FreshMain())
            {
                // Clears the default alarm so that a tick at 08:00 cannot open a blocking message
                // box.
                main.alarms.Clear();
                main.Show();
                var time = Ui.TimeLabel(main);
                // The label already reads HH:mm:ss before any tick, because ApplyAppearance called
                // UpdateTime.
                Assert.Matches(@"^\d\d:\d\d:\d\d$", time.Text);
                Assert.Equal(FormBorderStyle.None, main.FormBorderStyle);
                Assert.True(main.TopMost);
                Assert.Equal(Color.FromArgb(20, 20, 40), main.BackColor);
                Assert.Equal(Color.FromArgb(233, 69, 96), time.ForeColor);
                string first = time.Text;
                main.clockTimer.Start();
                // Waits up to 15 seconds for a tick to change the label; the shown time must then
                // trail the clock by 0–2 seconds.
                Ui.WaitFor(() => time.Text != first);
                main.clockTimer.Stop();
                Assert.InRange((DateTime.Now.TimeOfDay - TimeSpan.Parse(time.Text)).TotalSeconds, 0, 2);
            }
        }

        [Fact]
        public void SavedConfigIsReadBackAtTheNextStart()
        {
            // A name with spaces, a comma and non-ASCII characters exercises the six-way alarm
            // split and the UTF-8 storage.
            string tone = Path.Combine(Path.GetTempPath(), "我的 铃声, 早上.mp3");
            using (var main = Ui.FreshMain())
            {
                main.timeColor = Color.FromArgb(10, 200, 30);
                main.bgAlpha = 99;
                main.fontSize = 30;
                main.showSeconds = false;
                main.showDate = false;
                main.transparentBg = true;
                // Added after the default 08:00 alarm, so it is read back as alarms[1].
                main.alarms.Add(new AlarmItem { Hour = 6, Minute = 5, Enabled = false, Ringtone = tone, RingMode = 2, RingSeconds = 7 });
                main.SetEyeProtectSettings(true, 20, tone, 3);
                main.SaveConfig();
            }
            // Quiet, not FreshMain, because FreshMain would delete the file just saved.
            using (var main = Ui.Quiet(new MainForm()))
            {
                Assert.Equal(Color.FromArgb(10, 200, 30), main.timeColor);
                Assert.Equal(new object[] { 99, 30, false, false, true, true, 20, tone, 3 },
                    new object[] { main.bgAlpha, main.fontSize, main.showSeconds, main.showDate, main.transparentBg,
                        main.eyeProtectEnabled, main.eyeProtectInterval, main.eyeProtectRingtone, main.eyeProtectPlayTimes });
                Assert.Equal(2, main.alarms.Count);
                // The default alarm's null ringtone was saved as empty and must load back as null.
                Assert.Null(main.alarms[0].Ringtone);
                var a = main.alarms[1];
                Assert.Equal(new object[] { 6, 5, false, tone, 2, 7 }, new object[] { a.Hour, a.Minute, a.Enabled, a.Ringtone, a.RingMode, a.RingSeconds });
                main.Show();
                Assert.Matches(@"^\d\d:\d\d$", Ui.TimeLabel(main).Text);
                // Transparent mode makes BackColor equal TransparencyKey.
                Assert.Equal(main.TransparencyKey, main.BackColor);
            }
        }

        [Fact]
        public void AlarmsAreAddedSortedAndEdited()
        {
            using (var main = Ui.FreshMain())
            using (var dlg = new AlarmSettingsDialog(main))
            {
                dlg.Show();
                // The added alarm is expected at 08:00, and sorting must reorder main.alarms
                // itself, not only the list view.
                main.alarms[0].Hour = 9;
                Ui.Click(dlg, "添加闹钟");
                Ui.Click(dlg, "按时间排序");
                var list = Ui.Find<ListView>(dlg, l => true);
                Assert.Equal(new[] { "08:00", "09:00" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(8, main.alarms[0].Hour);

                using (var edit = new EditAlarmDialog(main.alarms[0]))
                {
                    edit.Show();
                    var nums = Ui.All(edit).OfType<NumericUpDown>().ToList();
                    // In tree order these are hour, minute and ring seconds, as the final
                    // assertion confirms.
                    nums[0].Value = 7; nums[1].Value = 45; nums[2].Value = 90;
                    Ui.Find<CheckBox>(edit, c => true).Checked = false;
                    // Excluding controls whose parent is an UpDownBase skips the edit boxes inside
                    // the NumericUpDowns and reaches the ringtone path box.
                    Ui.Find<TextBox>(edit, t => !(t.Parent is UpDownBase)).Text = "/tmp/bell.ogg";
                    // Index 1 is expected to become RingMode 1.
                    Ui.Find<ComboBox>(edit, c => true).SelectedIndex = 1;
                    Ui.Click(edit, "确定");
                    Assert.Equal(DialogResult.OK, edit.DialogResult);
                }
                var a = main.alarms[0];
                Assert.Equal(new object[] { 7, 45, false, "/tmp/bell.ogg", 1, 90 }, new object[] { a.Hour, a.Minute, a.Enabled, a.Ringtone, a.RingMode, a.RingSeconds });
            }
        }

        [Fact]
        public void AppearancePreviewsResetsAndSavesOnOk()
        {
            using (var main = Ui.FreshMain())
            using (var dlg = new AppearanceDialog(main))
            {
                main.Show();
                dlg.Show();
                var time = Ui.TimeLabel(main);
                var tracks = Ui.All(dlg).OfType<TrackBar>().ToList();
                tracks[0].Value = 30;
                Ui.Find<CheckBox>(dlg, c => c.Text == "显示秒").Checked = false;
                Ui.Click(dlg, "预览");
                Assert.Equal(30, (int)time.Font.Size);
                Assert.Matches(@"^\d\d:\d\d$", time.Text);
                // Preview changes the clock without writing the config file.
                Assert.False(File.Exists(MainForm.ConfigPath));

                // Reset brings back the 52pt default with seconds shown.
                Ui.Click(dlg, "恢复默认");
                Assert.Equal(52, (int)time.Font.Size);
                Assert.Matches(@"^\d\d:\d\d:\d\d$", time.Text);

                tracks[0].Value = 40;
                tracks[1].Value = 255;
                Ui.Click(dlg, "确定");
                Assert.Equal(40, (int)time.Font.Size);
                // Alpha 255 gives Opacity 255/255.0 = 1.0.
                Assert.Equal(1.0, main.Opacity);
            }
            using (var main = Ui.Quiet(new MainForm()))
                Assert.Equal(new[] { 40, 255 }, new[] { main.fontSize, main.bgAlpha });
        }

        [Fact]
        public void EyeProtectOkStartsAndStopsTheReminder()
        {
            using (var main = Ui.FreshMain())
            {
                using (var dlg = new EyeProtectDialog(main))
                {
                    dlg.Show();
                    Ui.Find<CheckBox>(dlg, c => true).Checked = true;
                    var nums = Ui.All(dlg).OfType<NumericUpDown>().ToList();
                    // Interval 2 minutes and play count 0; for these inputs the assertions expect
                    // a stored play count of 1 and no ringtone.
                    nums[0].Value = 2;
                    nums[1].Value = 0;
                    Ui.Find<TextBox>(dlg, t => !(t.Parent is UpDownBase)).Text = "/tmp/rest.wav";
                    Ui.Click(dlg, "确定");
                }
                Assert.True(main.eyeTimer.Enabled);
                Assert.Equal(2 * 60000, main.eyeTimer.Interval);
                Assert.Null(main.eyeProtectRingtone);
                Assert.Equal(1, main.eyeProtectPlayTimes);
                // OK also writes the config file that FreshMain had deleted.
                Assert.True(File.Exists(MainForm.ConfigPath));

                using (var dlg = new EyeProtectDialog(main))
                {
                    dlg.Show();
                    Ui.Find<CheckBox>(dlg, c => true).Checked = false;
                    Ui.Click(dlg, "确定");
                }
                Assert.False(main.eyeTimer.Enabled);
            }
        }

        [Fact]
        public void AboutShowsHeadJpgElseTheDrawnFace()
        {
            // A temporary working directory, restored in finally, controls whether a head.jpg is
            // present for AboutDialog.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MySmallClockAbout")).FullName;
            string old = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                File.Delete("head.jpg");
                using (var dlg = new AboutDialog())
                {
                    dlg.Show();
                    var face = (Bitmap)Ui.Find<PictureBox>(dlg, p => true).Image;
                    Assert.Equal(new Size(96, 96), face.Size);
                    // Without head.jpg a drawn 96×96 face is expected, gray at pixel (48, 20).
                    Assert.Equal(Color.Gray.ToArgb(), face.GetPixel(48, 20).ToArgb());
                }
                // A 10×12 JPEG must be shown at its own size.
                using (var head = new Bitmap(10, 12)) head.Save("head.jpg", ImageFormat.Jpeg);
                using (var dlg = new AboutDialog())
                {
                    dlg.Show();
                    Assert.Equal(new Size(10, 12), Ui.Find<PictureBox>(dlg, p => true).Image.Size);
                }
            }
            finally { Environment.CurrentDirectory = old; }
        }

        [Fact]
        public void ExitStopsSoundAndTimers()
        {
            var main = Ui.FreshMain();
            main.Show();
            main.clockTimer.Start();
            main.SetEyeProtectSettings(true, 1, null, 1);
            // An hour-long looping default ringtone, so within the wait only ExitApp's Stop can
            // end it.
            main.player.Play(MainForm.DefaultRingtone, int.MaxValue, 3600);
            main.ExitApp();
            Ui.WaitFor(() => !main.player.IsPlaying);
            Assert.False(main.player.IsPlaying);
            Assert.False(main.clockTimer.Enabled);
            Assert.False(main.eyeTimer.Enabled);
            Assert.False(main.Visible);
        }
    }
}
