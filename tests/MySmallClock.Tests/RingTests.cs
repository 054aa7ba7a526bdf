/*
 * Tests alarm timing and ringing with no dialogs involved. DueAlarms is called with fixed times
 * and StartRing is timed with the default ringtone. LoadWave output for small MP3 and Ogg files in
 * the data folder is checked header field by header field and in its sample peak.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace SmallAlarmClock.Tests
{
    public class RingTests
    {
        [Fact]
        public void EnabledAlarmsAreDueOnceInTheirMinute()
        {
            using (var main = Ui.FreshMain())
            {
                main.alarms.Add(new AlarmItem { Hour = 8, Minute = 0, Enabled = false });
                main.alarms.Add(new AlarmItem { Hour = 8, Minute = 1 });
                var at = new DateTime(2026, 12, 16, 8, 0, 5);
                // The list is now an enabled 08:00, a disabled 08:00 and an enabled 08:01; at
                // 08:00:05 only the first is due.
                Assert.Same(main.alarms[0], Assert.Single(main.DueAlarms(at)));
                // 30 seconds later has the same minute key, so nothing is returned again.
                Assert.Empty(main.DueAlarms(at.AddSeconds(30)));
                // The next minute matches the 08:01 alarm at index 2.
                Assert.Same(main.alarms[2], Assert.Single(main.DueAlarms(at.AddMinutes(1))));
            }
        }

        [Fact]
        public void ModeZeroLoopsForItsSecondsAndTheOthersPlayOnce()
        {
            using (var main = Ui.FreshMain())
            {
                var watch = Stopwatch.StartNew();
                // Mode 0 loops until its 1-second timer stops it; 900–3000 ms allows for loading
                // and thread start.
                main.StartRing(new AlarmItem { RingMode = 0, RingSeconds = 1 });
                Thread.Sleep(500);
                Assert.True(main.player.IsPlaying);
                Ui.WaitFor(() => !main.player.IsPlaying);
                Assert.InRange(watch.ElapsedMilliseconds, 900, 3000);

                // Mode 1 plays once, so it ends with the file, long before the 3600 seconds.
                main.StartRing(new AlarmItem { RingMode = 1, RingSeconds = 3600 });
                Ui.WaitFor(() => !main.player.IsPlaying);
                Assert.False(main.player.IsPlaying);
            }
        }

        [Theory]
        [InlineData("tiny.mp3", 44100, 2)]
        [InlineData("tiny.ogg", 16000, 1)]
        public void Mp3AndOggDecodeToPcmWave(string file, int rate, int channels)
        {
            byte[] wav = RingtonePlayer.LoadWave(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", file));
            Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
            // Offsets follow ToWave's 44-byte header: channels at 22, sample rate at 24, data
            // length at 40 and samples from 44.
            Assert.Equal(channels, BitConverter.ToInt16(wav, 22));
            Assert.Equal(rate, BitConverter.ToInt32(wav, 24));
            // Data bytes divided by bytes per second give the clip length, expected between 0.28
            // and 0.45 seconds.
            Assert.InRange(BitConverter.ToInt32(wav, 40) / (double)(rate * channels * 2), 0.28, 0.45);
            int peak = 0;
            for (int i = 44; i < wav.Length; i += 2) peak = Math.Max(peak, Math.Abs((int)BitConverter.ToInt16(wav, i)));
            // The 16-bit peak checks the float-to-short scaling.
            Assert.InRange(peak, 2000, 8000);
        }
    }
}
