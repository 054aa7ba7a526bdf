/*
 * Checks for, downloads and installs new releases. GetVersionInfo fetches version.json from
 * BaseUrl and reads its fields into a VersionInfo with simple regex matching. IsNewer compares
 * dotted version strings, DownloadFile fetches a file asynchronously and reports progress and
 * completion through callbacks, and ApplyUpdate unpacks the zip and hands over to a batch script
 * that copies the files over the install folder and restarts the program. The batch step only
 * works after this process exits, which is why ApplyUpdate ends by calling MainForm.ExitApp.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SmallAlarmClock
{
    // ==========================================
    // 在线更新
    // ==========================================
    public class VersionInfo
    {
        public string Version = "";
        public string Url = "";
        public string Notes = "";
        public bool Mandatory;
    }

    public static class Updater
    {
        // 更新地址可由环境变量 MYSMALLCLOCK_UPDATE_URL 指定（以 / 结尾）
        public static string BaseUrl
        {
            get { return Environment.GetEnvironmentVariable("MYSMALLCLOCK_UPDATE_URL") ?? "https://downloads.example/MySmallClock/"; }
        }
        public const string VersionFile = "version.json";

        // 比较版本号，latest > current 返回 true
        public static bool IsNewer(string latest, string current)
        {
            return Compare(latest, current) > 0;
        }

        /// <summary>
        /// Compares part by part, treating missing parts as 0, so "v1.2" equals "1.2.0" and "1.10"
        /// is newer than "1.9". It returns the difference of the first unequal parts, not just -1
        /// or 1.
        /// </summary>
        public static int Compare(string a, string b)
        {
            var x = Parse(a);
            var y = Parse(b);
            int n = Math.Max(x.Length, y.Length);
            for (int i = 0; i < n; i++)
            {
                int xa = i < x.Length ? x[i] : 0;
                int ya = i < y.Length ? y[i] : 0;
                if (xa != ya) return xa - ya;
            }
            return 0;
        }

        private static int[] Parse(string v)
        {
            if (string.IsNullOrEmpty(v)) return new int[0];
            // Only leading v/V letters are stripped, after trimming whitespace.
            string s = v.Trim().TrimStart('v', 'V');
            var parts = s.Split('.');
            var arr = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                int n;
                // A part that is not a number fails to parse and counts as 0, e.g. "1.2-beta"
                // becomes [1, 0].
                int.TryParse(parts[i], out n);
                arr[i] = n;
            }
            return arr;
        }

        public static VersionInfo GetVersionInfo()
        {
            string url = BaseUrl + VersionFile;
            using (var wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                // Asks caches not to serve a stale version file.
                wc.Headers.Add("Cache-Control", "no-cache");
                // Network and HTTP failures are thrown from here to the caller; nothing is caught
                // in this class.
                string json = wc.DownloadString(url);
                return ParseVersionInfo(json);
            }
        }

        public static VersionInfo ParseVersionInfo(string json)
        {
            var info = new VersionInfo();
            info.Version = GetJsonString(json, "version");
            info.Url = GetJsonString(json, "url");
            info.Notes = GetJsonString(json, "notes");
            info.Mandatory = GetJsonBool(json, "mandatory");
            // A version file without a url key falls back to the standard zip name under BaseUrl.
            if (string.IsNullOrEmpty(info.Url))
                info.Url = BaseUrl + "MySmallClock.zip";
            return info;
        }

        private static string GetJsonString(string json, string key)
        {
            // Finds the first "key": "string" pair anywhere in the text, nested or not, allowing
            // escaped quotes inside the value. A key whose value is not a string gives "".
            var m = Regex.Match(json, "\"" + Regex.Escape(key) + "\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
            if (!m.Success) return "";
            return Unescape(m.Groups[1].Value);
        }
        private static bool GetJsonBool(string json, string key)
        {
            // Only the lowercase literals true and false match; a missing key or any other value
            // gives false.
            var m = Regex.Match(json, "\"" + Regex.Escape(key) + "\"\\s*:\\s*(true|false)");
            return m.Success && m.Groups[1].Value == "true";
        }
        private static string Unescape(string s)
        {
            return Regex.Replace(s, "\\\\([\"\\\\nrt])", m =>
            {
                string c = m.Groups[1].Value;
                return c == "n" ? "\n" : c == "r" ? "" : c == "t" ? "\t" : c;
            });
        }

        public static void DownloadFile(string url, string dest, Action<int> progress, Action<Exception> done)
        {
            using (var wc = new WebClient())
            {
                wc.DownloadProgressChanged += (s, e) => { if (progress != null) progress(e.ProgressPercentage); };
                // Runs once the transfer ends; a missing file is reported as an error even when
                // WebClient gave none. The exception is null on success.
                wc.DownloadFileCompleted += (s, e) =>
                {
                    Exception ex = e.Error;
                    if (ex == null && !File.Exists(dest)) ex = new Exception("下载完成后未找到文件。");
                    if (done != null) done(ex);
                };
                wc.DownloadFileAsync(new Uri(url), dest);
            }
        }

        // 解压 ZIP → bat 延时覆盖并重启
        public static void ApplyUpdate(string zipPath, MainForm main)
        {
            string exeDir = Path.GetDirectoryName(Application.ExecutablePath);
            string temp = Path.Combine(Path.GetTempPath(), "MySmallClockUpdate_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            ZipFile.ExtractToDirectory(zipPath, temp);

            // Quotes are removed so the paths cannot close the quoted arguments in the script
            // early.
            string dir = exeDir.Replace("\"", "");
            string tempDir = temp.Replace("\"", "");
            var sb = new StringBuilder();
            sb.AppendLine("@echo off");
            // Switches the console to UTF-8 to match the BOM-less UTF-8 file written below, so
            // paths with non-ASCII characters survive; a BOM would also spoil the first command.
            sb.AppendLine("chcp 65001 >nul");
            // The two-second wait gives this process time to exit and release its files before
            // they are overwritten.
            sb.AppendLine("timeout /t 2 /nobreak >nul");
            // /y overwrites without asking, /e copies subfolders including empty ones, and /i
            // treats the target as a folder.
            sb.AppendLine("xcopy /y /e /i \"" + tempDir + "\\*\" \"" + dir + "\\\"");
            sb.AppendLine("start \"\" \"" + Path.Combine(dir, "MySmallClock.exe") + "\"");
            string bat = Path.Combine(temp, "update.bat");
            File.WriteAllText(bat, sb.ToString(), new UTF8Encoding(false));

            Process.Start(new ProcessStartInfo { FileName = bat, UseShellExecute = true, CreateNoWindow = true });
            // Exits right after the script starts, so the script's wait covers the shutdown.
            main.ExitApp();
        }
    }
}
