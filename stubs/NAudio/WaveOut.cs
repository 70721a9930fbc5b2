// Stand-in for NAudio's WaveOut, the Windows sound device, which these machines lack: it pulls the sound
// at playback pace on a background thread and drops it.
using System.Diagnostics;
using System.Threading;

namespace NAudio.Wave
{
    public class WaveOut : System.IDisposable
    {
        IWaveProvider provider;
        int playback;

        public void Init(IWaveProvider waveProvider) { provider = waveProvider; }

        /// <summary>Reads the provider in 50 ms pieces, each when its time has come, until it ends or Stop is called.</summary>
        public void Play()
        {
            var source = provider;
            int mine = Interlocked.Increment(ref playback);
            new Thread(() =>
            {
                var format = source.WaveFormat;
                var buffer = new byte[format.AverageBytesPerSecond / 20 / format.BlockAlign * format.BlockAlign];
                var clock = Stopwatch.StartNew();
                long played = 0;
                int read;
                while (Volatile.Read(ref playback) == mine && (read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    played += read;
                    long ahead = played * 1000 / format.AverageBytesPerSecond - clock.ElapsedMilliseconds;
                    if (ahead > 0) Thread.Sleep((int)ahead);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Ends playback without waiting for the thread.</summary>
        public void Stop() { Interlocked.Increment(ref playback); }

        public void Dispose() { Stop(); }
    }
}
