/*
 * Plays one ringtone at a time on a background thread. Play stops the current sound, loads the
 * file as WAV bytes and loops PlaySync until the repeat count runs out, Stop is called or an
 * optional time limit fires. The volatile player field is the shared state: each playback thread
 * keeps going only while the field still holds its own SoundPlayer, so clearing or replacing it
 * ends the old loop. LoadWave passes other files through unchanged and turns MP3 and Ogg into
 * 16-bit PCM WAV through ToWave.
 */
using System;
using System.IO;
using System.Media;
using System.Text;
using System.Threading;
using NLayer;
using NVorbis;

namespace SmallAlarmClock
{
    // ==========================================
    // 铃声播放：SoundPlayer 播放 wave 数据，mp3 / ogg 先解码为 16 位 PCM
    // ==========================================
    public class RingtonePlayer
    {
        /// <summary>
        /// Written by callers of Play and Stop, and read by the playback thread and the timer
        /// callback.
        /// </summary>
        private volatile SoundPlayer player;
        private Thread thread;

        /// <summary>
        /// Still true in the short gap between Stop and the loop noticing that it is no longer
        /// current.
        /// </summary>
        public bool IsPlaying { get { return thread != null && thread.IsAlive; } }

        // 连续播放 times 遍；seconds > 0 时到时即停
        public void Play(string path, int times, int seconds)
        {
            Stop();
            // The file is fully decoded on the calling thread, so read and decode errors are
            // thrown by Play itself.
            var sp = new SoundPlayer(new MemoryStream(LoadWave(path)));
            player = sp;
            thread = new Thread(() =>
            {
                // The one-shot timer fires after seconds*1000 ms (30 gives 30000) and stops only
                // if this playback is still current, so it cannot cut off a newer ringtone;
                // disposing it when the loop ends cancels a pending stop.
                using (new Timer(_ => { if (player == sp) Stop(); }, null, seconds > 0 ? seconds * 1000 : Timeout.Infinite, Timeout.Infinite))
                    for (int i = 0; i < times && player == sp; i++) sp.PlaySync();
            }) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            var sp = player;
            player = null;
            // sp.Stop makes the running PlaySync return, and the loop then sees that player no
            // longer matches and exits.
            if (sp != null) sp.Stop();
        }

        public static byte[] LoadWave(string path)
        {
            // The choice is made by extension alone, case-insensitively; any other extension, .wav
            // included, is read raw and must already be a format SoundPlayer accepts.
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".mp3": using (var f = new MpegFile(path)) return ToWave(f.SampleRate, f.Channels, f.ReadSamples);
                case ".ogg": using (var f = new VorbisReader(path)) return ToWave(f.SampleRate, f.Channels, f.ReadSamples);
                default: return File.ReadAllBytes(path);
            }
        }

        private static byte[] ToWave(int rate, int channels, Func<float[], int, int, int> read)
        {
            var pcm = new MemoryStream();
            // One second of interleaved samples: 44100 × 2 = 88200 floats for stereo.
            var buf = new float[rate * channels];
            int n;
            while ((n = read(buf, 0, buf.Length)) > 0)
                for (int i = 0; i < n; i++)
                {
                    // Clamps to [-1, 1] and scales, so 0.5 becomes 16383; the low byte is written
                    // first, as WAV requires.
                    short s = (short)(Math.Max(-1f, Math.Min(1f, buf[i])) * short.MaxValue);
                    pcm.WriteByte((byte)s); pcm.WriteByte((byte)(s >> 8));
                }
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // A 44-byte header: RIFF size is 36 plus the data length, then a 16-byte fmt chunk
            // with format 1 (PCM), byte rate rate*channels*2 (176400 for 44100 Hz stereo), block
            // align channels*2 and 16 bits per sample.
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + (int)pcm.Length); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write((short)1); w.Write((short)channels); w.Write(rate);
            w.Write(rate * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write((int)pcm.Length);
            pcm.WriteTo(ms);
            return ms.ToArray();
        }
    }
}
