/*
 * Test helpers: a depth-first walk of a control tree, clicking buttons by caption, waiting while
 * pumping the message loop, and building clocks with their timers stopped. The assembly attribute
 * turns off parallel test runs, since the tests share one config file and the UI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SmallAlarmClock.Tests
{
    // Finds and drives the controls that a user would use.
    static class Ui
    {
        /// <summary>
        /// Each control is yielded before its descendants, so Find returns the first match in tree
        /// order.
        /// </summary>
        public static IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (var d in All(c)) yield return d;
            }
        }

        public static T Find<T>(Control root, Func<T, bool> match) where T : Control
        {
            // First throws when nothing matches, which fails the test.
            return All(root).OfType<T>().First(match);
        }

        public static void Click(Control root, string text)
        {
            Find<Button>(root, b => b.Text == text).PerformClick();
        }

        public static void WaitFor(Func<bool> done)
        {
            var end = DateTime.Now.AddSeconds(15);
            // Gives up after 15 seconds without failing, so callers assert afterwards; DoEvents
            // lets timer ticks and BeginInvoke calls run meanwhile.
            while (!done() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(20); }
        }

        // A clock started with no config file, its timers stopped so that no alarm can ring in a test.
        public static MainForm FreshMain()
        {
            // File.Delete does not throw when the file is absent.
            File.Delete(MainForm.ConfigPath);
            return Quiet(new MainForm());
        }

        public static MainForm Quiet(MainForm main)
        {
            // The constructor starts clockTimer, so it is stopped right after construction,
            // together with eyeTimer.
            main.clockTimer.Stop();
            main.eyeTimer.Stop();
            return main;
        }

        public static Label TimeLabel(MainForm main)
        {
            // Finds the time label by shape, a ':' at index 2 as in HH:mm or HH:mm:ss; the date
            // label has a digit there.
            return Find<Label>(main, l => l.Text.Length >= 5 && l.Text[2] == ':');
        }
    }
}
