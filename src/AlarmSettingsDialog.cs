/*
 * Lets the user manage the list of alarms that MainForm owns: the list view shows each alarm's
 * time, on/off state, ring length and ringtone, and the buttons add, remove, sort, save or (on
 * double-click) edit entries. Every action changes the shared main.alarms list in place and then
 * calls LoadAlarms to rebuild the view from it, so the view always matches that list's order.
 * Nothing is written to disk until Save calls MainForm.SaveConfig, but changes already made to the
 * list stay in memory even if the dialog is closed without saving.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SmallAlarmClock
{
    // ==========================================
    // 闹钟设置对话框
    // ==========================================
    public class AlarmSettingsDialog : Form
    {
        /// <summary>
        /// Parent form whose alarms list is read and changed directly, with no private copy.
        /// </summary>
        private MainForm main;
        private ListView listView;
        private Button btnAdd, btnRemove, btnSort, btnSave;

        public AlarmSettingsDialog(MainForm parent)
        {
            main = parent;
            Text = "闹钟管理"; Size = new Size(750, 620);
            StartPosition = FormStartPosition.CenterScreen; FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false;
            BackColor = UiTheme.FormBack; Padding = new Padding(20);

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(10) };
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60f));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));

            listView = new ListView { View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill, Font = new Font("Microsoft YaHei", 10f) };
            listView.Columns.Add("时间", 100); listView.Columns.Add("启用", 80); listView.Columns.Add("响铃时长", 110); listView.Columns.Add("铃声", 310);
            listView.DoubleClick += (s, e) => { EditAlarm(); };
            layout.Controls.Add(listView, 0, 0);

            var btnPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, Dock = DockStyle.Fill };
            btnAdd = new Button { Text = "添加闹钟" }; btnAdd.Click += (s, e) => { AddAlarm(); };
            btnRemove = new Button { Text = "删除选中" }; btnRemove.Click += (s, e) => { RemoveAlarm(); };
            btnSort = new Button { Text = "按时间排序" }; btnSort.Click += (s, e) => { SortAlarms(); };
            btnSave = new Button { Text = "保存" }; btnSave.Click += (s, e) => { SaveAlarms(); };
            btnPanel.Controls.Add(btnAdd); btnPanel.Controls.Add(btnRemove); btnPanel.Controls.Add(btnSort); btnPanel.Controls.Add(btnSave);
            layout.Controls.Add(btnPanel, 0, 1);

            var lblTip = new Label { Text = "先排序、再保存；每个闹钟可独立选择铃声（留空则使用默认）", ForeColor = Color.Gray, Font = new Font("Microsoft YaHei", 9f), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
            layout.Controls.Add(lblTip, 0, 2);
            Controls.Add(layout);
            UiTheme.Apply(this);

            LoadAlarms();
        }

        /// <summary>
        /// Rebuilds every row from main.alarms in list order. Each row's Tag keeps a reference to
        /// its AlarmItem, so remove and edit act on the object itself, not on a row index.
        /// </summary>
        private void LoadAlarms()
        {
            listView.Items.Clear();
            foreach (var alarm in main.alarms)
            {
                var item = new ListViewItem(string.Format("{0:00}:{1:00}", alarm.Hour, alarm.Minute));
                item.SubItems.Add(alarm.Enabled ? "启用" : "禁用");
                item.SubItems.Add(RingDurationText(alarm));
                item.SubItems.Add(string.IsNullOrEmpty(alarm.Ringtone) ? "(使用默认)" : Path.GetFileName(alarm.Ringtone));
                item.Tag = alarm;
                listView.Items.Add(item);
            }
        }

        /// <summary>
        /// Mode 1 and 2 get fixed labels; mode 0 and any other value show RingSeconds, e.g. 30
        /// shows as "30秒".
        /// </summary>
        private static string RingDurationText(AlarmItem a)
        {
            switch (a.RingMode)
            {
                case 1: return "播完整首";
                case 2: return "只播放一次";
                default: return string.Format("{0}秒", a.RingSeconds);
            }
        }

        private void AddAlarm()
        {
            // A new alarm defaults to 08:00, enabled, with a null ringtone, which LoadAlarms shows
            // as the default ringtone; RingMode and RingSeconds keep whatever AlarmItem starts
            // with.
            main.alarms.Add(new AlarmItem { Hour = 8, Minute = 0, Enabled = true, Ringtone = null });
            LoadAlarms();
        }

        private void RemoveAlarm()
        {
            if (listView.SelectedItems.Count == 0) { MessageBox.Show("请先选中一个闹钟", "提示"); return; }
            // The list may never go below one alarm, and this is checked before the user is asked
            // to confirm.
            if (main.alarms.Count <= 1) { MessageBox.Show("至少保留一个闹钟", "警告"); return; }
            // Only the first selected row is removed, even if several are selected.
            var alarm = (AlarmItem)listView.SelectedItems[0].Tag;
            if (MessageBox.Show("确定删除选中的闹钟吗？", "确认删除", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                main.alarms.Remove(alarm); LoadAlarms();
            }
        }

        private void EditAlarm()
        {
            if (listView.SelectedItems.Count == 0) return;
            var alarm = (AlarmItem)listView.SelectedItems[0].Tag;
            using (var dlg = new EditAlarmDialog(alarm))
            {
                // EditAlarmDialog writes into the same AlarmItem only on OK, so the view is
                // refreshed only then; cancelling leaves the object untouched.
                if (dlg.ShowDialog() == DialogResult.OK) { LoadAlarms(); }
            }
        }

        private void SortAlarms()
        {
            // Orders by minutes since midnight, e.g. 07:30 gives 450 and 08:05 gives 485, so 07:30
            // comes first.
            main.alarms.Sort((a, b) => (a.Hour * 60 + a.Minute).CompareTo(b.Hour * 60 + b.Minute));
            LoadAlarms();
        }

        private void SaveAlarms()
        {
            // Persists the current in-memory list, including any sort, then closes the dialog.
            main.SaveConfig();
            MessageBox.Show("已保存", "提示");
            Close();
        }
    }
}
