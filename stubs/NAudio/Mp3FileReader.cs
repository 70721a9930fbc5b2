// Replacements for the Windows parts of NAudio (ACM and winmm), which don't run here: only what 003 calls.
// MP3 is decoded by the NLayer package; the rest is NAudio.Core's.
using System;
using System.IO;
using NLayer;

namespace NAudio.Wave
{
    /// <summary>An MP3 decoded to 32-bit float samples; it closes the stream only when it opened the file itself.</summary>
    public class Mp3FileReader : WaveStream
    {
        readonly MpegFile mpeg;
        readonly WaveFormat format;
        readonly Stream ownStream;

        public Mp3FileReader(string mp3FileName) : this(File.OpenRead(mp3FileName), true) { }

        public Mp3FileReader(Stream inputStream) : this(inputStream, false) { }

        Mp3FileReader(Stream inputStream, bool ownInputStream)
        {
            mpeg = new MpegFile(inputStream);
            format = WaveFormat.CreateIeeeFloatWaveFormat(mpeg.SampleRate, mpeg.Channels);
            if (ownInputStream) ownStream = inputStream;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && ownStream != null) ownStream.Dispose();
            base.Dispose(disposing);
        }

        public override WaveFormat WaveFormat { get { return format; } }

        /// <summary>Bytes of float samples.</summary>
        public override long Length { get { return mpeg.Length; } }

        public override long Position
        {
            get { return mpeg.Position; }
            set { mpeg.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count) { return mpeg.ReadSamples(buffer, offset, count); }
    }

    /// <summary>An MP3 or WAV file read as float samples; once disposed, it reads as ended.</summary>
    public class AudioFileReader : ISampleProvider, IDisposable
    {
        readonly ISampleProvider samples;
        WaveStream reader;

        public AudioFileReader(string fileName)
        {
            reader = Path.GetExtension(fileName).Equals(".mp3", StringComparison.OrdinalIgnoreCase)
                ? new Mp3FileReader(fileName) : (WaveStream)new WaveFileReader(fileName);
            samples = reader.ToSampleProvider();
        }

        public WaveFormat WaveFormat { get { return samples.WaveFormat; } }

        public int Read(float[] buffer, int offset, int count)
        {
            lock (samples) return reader == null ? 0 : samples.Read(buffer, offset, count);
        }

        public void Dispose()
        {
            lock (samples)
            {
                if (reader != null) reader.Dispose();
                reader = null;
            }
        }
    }
}
