/*
 * A borderless, always-on-top desktop clock. A one-second timer refreshes the time and date labels
 * and asks DueAlarms for alarms matching the current minute, and a second timer raises eye-rest
 * reminders at an interval set in minutes. Both reminders go through BeginInvoke, so the modal
 * message box opens after the Tick handler returns. Notify starts the shared RingtonePlayer, waits
 * on the box, then stops the sound. Settings live in public fields that the dialogs receiving this
 * form read and change, and SaveConfig and LoadConfig round-trip them through a key=value file
 * beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SmallAlarmClock
{
    // ==========================================
    // 闹钟
    // ==========================================
    public class AlarmItem
    {
        /// <summary>
        /// DueAlarms compares Hour and Minute directly with DateTime.Hour and DateTime.Minute, so
        /// they follow the 0–23 and 0–59 ranges; nothing here checks them.
        /// </summary>
        public int Hour, Minute;
        public bool Enabled = true;
        public string Ringtone;          // null：使用默认铃声
        public int RingMode;             // 0 持续指定秒数，1 播完整首，2 只播放一次
        /// <summary>
        /// Read only when RingMode is 0, as the seconds after which the looping ringtone stops.
        /// </summary>
        public int RingSeconds = 30;
    }

    // ==========================================
    // 主窗口：无边框、置顶的桌面时钟
    // ==========================================
    public class MainForm : Form
    {
        /// <summary>
        /// Both paths are built from the application base directory rather than the working
        /// directory.
        /// </summary>
        public static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.txt");
        public static readonly string DefaultRingtone = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "default.wav");
        /// <summary>
        /// In transparent mode this colour is both painted as the background and made the
        /// TransparencyKey, so every pixel of it becomes see-through.
        /// </summary>
        private static readonly Color NoBackKey = Color.FromArgb(1, 1, 1);

        /// <summary>
        /// Starts with one enabled 08:00 alarm; LoadConfig clears the list when a config file
        /// exists, so this default remains only when there is no file.
        /// </summary>
        public List<AlarmItem> alarms = new List<AlarmItem> { new AlarmItem { Hour = 8, Minute = 0 } };
        public Color timeColor = Color.FromArgb(233, 69, 96);
        public Color bgColor = Color.FromArgb(20, 20, 40);
        public int bgAlpha = 180;
        public int fontSize = 52;
        public bool showSeconds = true, showDate = true, transparentBg = false;
        public bool eyeProtectEnabled = false;
        public int eyeProtectInterval = 45;
        public string eyeProtectRingtone = null;
        public int eyeProtectPlayTimes = 1;

        /// <summary>
        /// These are WinForms timers, so Tick runs on the UI thread; eyeTimer gets its interval
        /// from SetEyeProtectSettings.
        /// </summary>
        internal readonly Timer clockTimer = new Timer { Interval = 1000 };
        internal readonly Timer eyeTimer = new Timer();
        internal readonly RingtonePlayer player = new RingtonePlayer();
        private Label lblTime, lblDate;
        /// <summary>
        /// Minute key (yyyyMMddHHmm) last handled by DueAlarms; the clock ticks about sixty times a
        /// minute and this keeps an alarm from firing on each tick.
        /// </summary>
        private string lastAlarmMinute;
        /// <summary>
        /// Cursor position relative to the window's top-left corner, recorded on left press and
        /// held while dragging.
        /// </summary>
        private Point dragOffset;

        public MainForm()
        {
            Text = "MySmallClock";
            FormBorderStyle = FormBorderStyle.None; TopMost = true;
            // GrowAndShrink makes the window follow the labels, so a new fontSize or a hidden date
            // resizes the clock.
            AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink; Padding = new Padding(14, 6, 14, 8);

            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            lblTime = new Label { AutoSize = true };
            lblDate = new Label { AutoSize = true, Margin = new Padding(6, 0, 3, 0) };
            layout.Controls.Add(lblTime); layout.Controls.Add(lblDate);
            Controls.Add(layout);

            // Each item opens a modal dialog through Open, which disposes it when it closes.
            var menu = new ContextMenuStrip { Renderer = new ModernMenuRenderer(), Font = UiTheme.DefaultFont };
            menu.Items.Add("闹钟管理", null, (s, e) => Open(new AlarmSettingsDialog(this)));
            menu.Items.Add("外观设置", null, (s, e) => Open(new AppearanceDialog(this)));
            menu.Items.Add("护眼设置", null, (s, e) => Open(new EyeProtectDialog(this)));
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("检查更新", null, (s, e) => Open(new UpdateForm(this)));
            menu.Items.Add("开发者介绍", null, (s, e) => Open(new AboutDialog()));
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("退出", null, (s, e) => ExitApp());

            // 右键菜单与左键拖动：窗口和其上的标签都响应
            foreach (Control c in new Control[] { this, layout, lblTime, lblDate })
            {
                c.ContextMenuStrip = menu;
                // Example: window at (100,50) and cursor at (130,70) give offset (30,20); moving
                // the cursor to (230,170) puts the window at (200,150).
                c.MouseDown += (s, e) => { if (e.Button == MouseButtons.Left) dragOffset = new Point(Cursor.Position.X - Left, Cursor.Position.Y - Top); };
                c.MouseMove += (s, e) => { if (e.Button == MouseButtons.Left) Location = new Point(Cursor.Position.X - dragOffset.X, Cursor.Position.Y - dragOffset.Y); };
            }

            LoadConfig();
            ApplyAppearance();
            // Feeds the just-loaded fields back in so the eye timer's interval and enabled state
            // match the config.
            SetEyeProtectSettings(eyeProtectEnabled, eyeProtectInterval, eyeProtectRingtone, eyeProtectPlayTimes);
            // 提醒在计时器事件之外弹出，提醒期间时钟照常走动
            eyeTimer.Tick += (s, e) => BeginInvoke((Action)(() => Notify("已连续用眼 " + eyeProtectInterval + " 分钟，请起身休息，远眺放松一下眼睛。", "护眼提醒", () =>
            {
                // With no eye ringtone the reminder is silent; alarms, by contrast, fall back to
                // DefaultRingtone.
                if (!string.IsNullOrEmpty(eyeProtectRingtone)) player.Play(eyeProtectRingtone, eyeProtectPlayTimes, 0);
            })));
            clockTimer.Tick += (s, e) =>
            {
                UpdateTime();
                var due = DueAlarms(DateTime.Now);
                // due is computed before BeginInvoke; several alarms in one minute show their
                // boxes one after another, each ringing until its box is closed.
                if (due.Count > 0) BeginInvoke((Action)(() => due.ForEach(a =>
                    Notify(string.Format("闹钟时间到：{0:00}:{1:00}", a.Hour, a.Minute), "闹钟", () => StartRing(a)))));
            };
            clockTimer.Start();
        }

        private void Open(Form dlg)
        {
            // The using block disposes the dialog once the modal ShowDialog returns.
            using (dlg) dlg.ShowDialog(this);
        }

        private void UpdateTime()
        {
            var now = DateTime.Now;
            lblTime.Text = now.ToString(showSeconds ? "HH:mm:ss" : "HH:mm");
            // The date is formatted with the zh-CN culture whatever the system locale, so weekday
            // names come out in Chinese.
            lblDate.Text = now.ToString("yyyy年M月d日 dddd", new CultureInfo("zh-CN"));
        }

        public void ApplyAppearance()
        {
            // New fonts are built on every call. The date size is a quarter of fontSize but at
            // least 9: 52 gives 13, while 30 gives 30/4 = 7 by integer division, raised to 9.
            lblTime.Font = new Font("Microsoft YaHei", fontSize, FontStyle.Bold);
            lblDate.Font = new Font("Microsoft YaHei", Math.Max(9, fontSize / 4));
            lblTime.ForeColor = lblDate.ForeColor = timeColor;
            lblDate.Visible = showDate;
            // 透明背景：背景色设为透明色键，只显示文字；否则整个窗口按 bgAlpha 的不透明度显示
            BackColor = transparentBg ? NoBackKey : bgColor;
            TransparencyKey = transparentBg ? NoBackKey : Color.Empty;
            // Example: bgAlpha 180 gives 180/255 ≈ 0.71 opacity, which also fades the text.
            Opacity = transparentBg ? 1.0 : bgAlpha / 255.0;
            // Refreshes the labels at once so a change such as showSeconds shows without waiting
            // for the next tick.
            UpdateTime();
        }

        // 到点且启用的闹钟；同一分钟只返回一次
        internal List<AlarmItem> DueAlarms(DateTime now)
        {
            // The key includes the date, so the same clock time on another day counts as a new
            // minute.
            string minute = now.ToString("yyyyMMddHHmm");
            // A later call in the same minute, say 08:00:35 after 08:00:05, returns a fresh empty
            // list rather than null.
            if (minute == lastAlarmMinute) return new List<AlarmItem>();
            // The key is stored before matching, so a minute with no matching alarm is consumed as
            // well.
            lastAlarmMinute = minute;
            return alarms.FindAll(a => a.Enabled && a.Hour == now.Hour && a.Minute == now.Minute);
        }

        // 0：循环播放 RingSeconds 秒；1 播完整首、2 只播放一次：都播一遍
        internal void StartRing(AlarmItem a)
        {
            string path = string.IsNullOrEmpty(a.Ringtone) ? DefaultRingtone : a.Ringtone;
            // int.MaxValue repeats make RingSeconds the real limit; with RingSeconds 0 or less,
            // Play gets no time limit and only Stop ends the loop.
            if (a.RingMode == 0) player.Play(path, int.MaxValue, a.RingSeconds);
            else player.Play(path, 1, 0);
        }

        // 响铃并弹出提醒，关闭提醒即停止铃声；铃声无法播放时仍然提醒
        private void Notify(string text, string caption, Action ring)
        {
            // An exception from Play, such as LoadWave failing to read or decode the file, is
            // discarded.
            try { ring(); } catch (Exception) { }
            MessageBox.Show(this, text, caption);
            // MessageBox.Show blocks until closed, so Stop runs only afterwards and ends whatever
            // the shared player is playing.
            player.Stop();
        }

        public void SetEyeProtectSettings(bool enabled, int interval, string ringtone, int playTimes)
        {
            eyeProtectEnabled = enabled;
            eyeProtectInterval = interval;
            eyeProtectRingtone = ringtone;
            eyeProtectPlayTimes = playTimes;
            // Stopping and re-enabling restarts the countdown, so saving settings starts the next
            // reminder a full interval later.
            eyeTimer.Stop();
            // Minutes to milliseconds: 45 becomes 2,700,000.
            eyeTimer.Interval = interval * 60000;
            eyeTimer.Enabled = enabled;
        }

        public void ExitApp()
        {
            // Everything is stopped before Application.Exit, so no further tick or ringtone fires
            // during shutdown.
            clockTimer.Stop();
            eyeTimer.Stop();
            player.Stop();
            Application.Exit();
        }

        // ==========================================
        // 配置文件：exe 旁的 UTF-8 文本，每行 键=值
        // ==========================================
        public void SaveConfig()
        {
            // Booleans are written as True/False, which bool.Parse reads back. Colours are written
            // as signed ARGB integers, so an opaque colour such as the default time colour comes
            // out negative.
            var sb = new StringBuilder();
            sb.AppendLine("timeColor=" + timeColor.ToArgb());
            sb.AppendLine("bgColor=" + bgColor.ToArgb());
            sb.AppendLine("bgAlpha=" + bgAlpha);
            sb.AppendLine("fontSize=" + fontSize);
            sb.AppendLine("showSeconds=" + showSeconds);
            sb.AppendLine("showDate=" + showDate);
            sb.AppendLine("transparentBg=" + transparentBg);
            sb.AppendLine("eyeProtectEnabled=" + eyeProtectEnabled);
            sb.AppendLine("eyeProtectInterval=" + eyeProtectInterval);
            // A null ringtone is written as an empty value, which LoadConfig turns back into null.
            sb.AppendLine("eyeProtectRingtone=" + eyeProtectRingtone);
            sb.AppendLine("eyeProtectPlayTimes=" + eyeProtectPlayTimes);
            // 闹钟：时,分,启用,响铃方式,秒数,铃声（铃声放最后，路径里可有逗号）
            foreach (var a in alarms)
                sb.AppendLine(string.Format("alarm={0},{1},{2},{3},{4},{5}", a.Hour, a.Minute, a.Enabled, a.RingMode, a.RingSeconds, a.Ringtone));
            // UTF-8 with no byte-order mark keeps non-ASCII ringtone paths intact, and the whole
            // file is rewritten on each save.
            File.WriteAllText(ConfigPath, sb.ToString(), new UTF8Encoding(false));
        }

        private void LoadConfig()
        {
            // With no file, the field defaults stay, including the single 08:00 alarm.
            if (!File.Exists(ConfigPath)) return;
            // Because of the clear, a file with no alarm lines yields an empty alarm list.
            alarms.Clear();
            foreach (string line in File.ReadAllLines(ConfigPath, Encoding.UTF8))
            {
                // The split is at the first '=', so values may themselves contain '='. Lines
                // without one, and unknown keys, are skipped.
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string v = line.Substring(eq + 1);
                switch (line.Substring(0, eq))
                {
                    // A malformed value makes Parse throw out of LoadConfig and the constructor;
                    // fields parsed before that line keep their new values.
                    case "timeColor": timeColor = Color.FromArgb(int.Parse(v)); break;
                    case "bgColor": bgColor = Color.FromArgb(int.Parse(v)); break;
                    case "bgAlpha": bgAlpha = int.Parse(v); break;
                    case "fontSize": fontSize = int.Parse(v); break;
                    case "showSeconds": showSeconds = bool.Parse(v); break;
                    case "showDate": showDate = bool.Parse(v); break;
                    case "transparentBg": transparentBg = bool.Parse(v); break;
                    case "eyeProtectEnabled": eyeProtectEnabled = bool.Parse(v); break;
                    case "eyeProtectInterval": eyeProtectInterval = int.Parse(v); break;
                    case "eyeProtectRingtone": eyeProtectRingtone = v == "" ? null : v; break;
                    case "eyeProtectPlayTimes": eyeProtectPlayTimes = int.Parse(v); break;
                    case "alarm":
                        // At most six parts, so commas after the fifth stay in the path:
                        // "6,5,False,2,7,a, b.mp3" gives p[5] = "a, b.mp3".
                        var p = v.Split(new[] { ',' }, 6);
                        alarms.Add(new AlarmItem
                        {
                            Hour = int.Parse(p[0]), Minute = int.Parse(p[1]), Enabled = bool.Parse(p[2]),
                            RingMode = int.Parse(p[3]), RingSeconds = int.Parse(p[4]), Ringtone = p[5] == "" ? null : p[5]
                        });
                        break;
                }
            }
        }
    }
}
