/*
 * Tests the updater end to end: version comparison and version.json parsing are checked directly,
 * then UpdateForm is run against a local HTTP stub that serves chosen files. CheckWith points the
 * updater at the stub through the MYSMALLCLOCK_UPDATE_URL environment variable, opens the form,
 * waits for its button to enable, runs a step and returns the final status label. The update tests
 * compare MySmallClockUpdate_* temp folders before and after to see whether a download was
 * unpacked. The closing test installs PostedCalls so the download's callbacks run on the test
 * thread after the form is gone.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace SmallAlarmClock.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void VersionRules()
        {
            // Parts compare as numbers, not text: 10 beats 9.
            Assert.True(Updater.IsNewer("1.0.10", "1.0.9"));
            // A leading "v" is ignored.
            Assert.True(Updater.IsNewer("v1.1", "1.0.9"));
            // An extra nonzero part makes a version newer, while a trailing ".0" leaves it equal
            // and a shorter version loses.
            Assert.True(Updater.IsNewer("1.0.9.1", "1.0.9"));
            Assert.False(Updater.IsNewer("1.0.9.0", "1.0.9"));
            Assert.False(Updater.IsNewer("1.0", "1.0.9"));
            // Expects "x" to read as 0 and uppercase "V" to be dropped, so both sides become
            // 1.0.9.
            Assert.Equal(0, Updater.Compare("1.x.9", "V1.0.9"));
        }

        [Fact]
        public void ParseVersionInfoUnescapesAndFallsBackToTheZipBesideIt()
        {
            // The C# literal yields JSON with escaped quotes, a \n escape, a doubled backslash and
            // spaces around a colon; the notes must come back unescaped.
            var info = Updater.ParseVersionInfo("{ \"version\" : \"1.2.0\", \"notes\": \"修复 \\\"闹钟\\\"\\n路径 C:\\\\a\", \"mandatory\": true }");
            Assert.Equal("1.2.0", info.Version);
            Assert.Equal("修复 \"闹钟\"\n路径 C:\\a", info.Notes);
            Assert.True(info.Mandatory);
            // With no url key, the download address falls back to BaseUrl plus the zip name.
            Assert.Equal(Updater.BaseUrl + "MySmallClock.zip", info.Url);
            var given = Updater.ParseVersionInfo("{\"url\": \"http://127.0.0.1/x.zip\", \"mandatory\": false}");
            Assert.Equal("http://127.0.0.1/x.zip", given.Url);
            Assert.False(given.Mandatory);
        }

        [Theory]
        [InlineData("1.1.0", "发现新版本 v1.1.0")]
        [InlineData("1.0.9", "已是最新版本 v1.0.9")]
        [InlineData(null, "检查更新失败")]
        public void CheckShowsWhatTheServerHas(string version, string shown)
        {
            var files = new Dictionary<string, byte[]>();
            // Leaving version.json out makes the stub answer 404, which the null case expects to
            // show as a failed check.
            if (version != null) files["version.json"] = Encoding.UTF8.GetBytes("{\"version\": \"" + version + "\", \"notes\": \"说明\"}");
            using (var server = new StubServer(files))
                Assert.Equal(shown, CheckWith(server, form => { }));
        }

        [Theory]
        [InlineData(true, "更新失败")]   // downloaded and applied; Mono then refuses to start update.bat
        [InlineData(false, "下载失败")]
        public void UpdateDownloadsAndExtractsTheZip(bool zipServed, string shown)
        {
            var files = new Dictionary<string, byte[]> { { "version.json", Encoding.UTF8.GetBytes("{\"version\": \"1.1.0\"}") } };
            // Without the zip the version check still succeeds, but the download gets a 404.
            if (zipServed) files["MySmallClock.zip"] = Zip("readme.txt", "新版本");
            // Snapshot of existing folders, so leftovers from earlier runs are not counted.
            var before = UpdateDirs();
            using (var server = new StubServer(files))
                Assert.Equal(shown, CheckWith(server, form => Ui.Click(form, "立即更新")));
            var dirs = UpdateDirs().Except(before).ToList();
            Assert.Equal(zipServed ? 1 : 0, dirs.Count);
            if (!zipServed) return;
            Assert.Equal("新版本", File.ReadAllText(Path.Combine(dirs[0], "readme.txt")));
            string bat = File.ReadAllText(Path.Combine(dirs[0], "update.bat"));
            // The script must copy the extracted folder's contents, with the path quoted and
            // followed by a wildcard.
            Assert.Contains("xcopy /y /e /i \"" + dirs[0] + "\\*\"", bat);
        }

        [Fact]
        public void ClosingTheWindowDuringTheDownloadAbandonsTheUpdate()
        {
            var files = new Dictionary<string, byte[]> { { "version.json", Encoding.UTF8.GetBytes("{\"version\": \"1.1.0\"}") },
                { "MySmallClock.zip", Zip("readme.txt", "新版本") } };
            var before = UpdateDirs();
            var loop = new PostedCalls();
            using (var server = new StubServer(files))
                CheckWith(server, form =>
                {
                    var ui = SynchronizationContext.Current;
                    // Only the click runs under PostedCalls, so the download it starts posts its
                    // callbacks there; the UI context is restored before the form is closed.
                    SynchronizationContext.SetSynchronizationContext(loop);
                    Ui.Click(form, "立即更新");
                    SynchronizationContext.SetSynchronizationContext(ui);
                    form.Close();
                    // RunPosted reports true only when completion was already seen before a drain,
                    // so that drain also runs every callback posted up to completion, and anything
                    // they throw surfaces here.
                    Ui.WaitFor(loop.RunPosted);
                });
            Assert.True(loop.Completed);
            // No new folder means closing the window stopped the update before anything was
            // extracted.
            Assert.Empty(UpdateDirs().Except(before));
        }

        // Runs the download's callbacks on the test's thread, so that what they throw reaches the
        // test as it reaches the message loop on Windows (Mono's own loop drops it).
        private sealed class PostedCalls : SynchronizationContext
        {
            /// <summary>
            /// A concurrent queue, because Post is called from the download's side while RunPosted
            /// drains on the test thread.
            /// </summary>
            private readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
            public bool Completed;

            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Enqueue(() => d(state));
            }

            public override void OperationCompleted()
            {
                Completed = true;
            }

            // Runs what has been posted and says whether the download had ended before that.
            public bool RunPosted()
            {
                // Read before draining, so a true result guarantees the callbacks posted before
                // completion are run in this same pass.
                bool ended = Completed;
                Action call;
                while (posted.TryDequeue(out call)) call();
                return ended;
            }
        }

        private static string[] UpdateDirs()
        {
            return Directory.GetDirectories(Path.GetTempPath(), "MySmallClockUpdate_*");
        }

        // Opens UpdateForm against the server, runs the step, and returns the status it ends on.
        private static string CheckWith(StubServer server, Action<Form> step)
        {
            Environment.SetEnvironmentVariable("MYSMALLCLOCK_UPDATE_URL", server.Url);
            using (var main = Ui.FreshMain())
            using (var form = new UpdateForm(main))
            {
                form.Show();
                // The second label is taken as the status line.
                var status = Ui.All(form).OfType<Label>().ElementAt(1);
                var button = Ui.Find<Button>(form, b => true);
                // The button enabling marks the initial version check as finished.
                Ui.WaitFor(() => button.Enabled);
                step(form);
                // IsDisposed covers the closing case, where the button may never enable again.
                Ui.WaitFor(() => button.Enabled || form.IsDisposed);
                return status.Text;
            }
        }

        private static byte[] Zip(string name, string text)
        {
            var ms = new MemoryStream();
            // leaveOpen is true so disposing the archive writes its directory into the stream
            // without closing it, letting ToArray read the finished zip.
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            using (var w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(text);
            return ms.ToArray();
        }

        // Serves the given files on 127.0.0.1 and answers 404 for the rest.
        private sealed class StubServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly string Url;

            public StubServer(Dictionary<string, byte[]> files)
            {
                // Port 0 lets the system choose a free loopback port, which is read and released
                // for HttpListener to bind.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        // GetContext throws once Dispose closes the listener, which ends the
                        // serving loop.
                        try { ctx = listener.GetContext(); } catch (Exception) { return; }
                        byte[] body;
                        // The request path minus its leading slash is the key, so "/version.json"
                        // finds "version.json".
                        if (files.TryGetValue(ctx.Request.Url.AbsolutePath.TrimStart('/'), out body))
                            ctx.Response.OutputStream.Write(body, 0, body.Length);
                        else
                            ctx.Response.StatusCode = 404;
                        // Closing sends the response; with a body written and no status set it
                        // goes out as 200.
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
