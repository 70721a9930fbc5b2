// Replacements for the Windows parts of NAudio (ACM and winmm), which don't run here: only what 003 calls.
// MP3 is decoded by the NLayer package; the rest is NAudio.Core's.
using System;
using System.IO;
using NLayer;

namespace NAudio.Wave
{
    /// <summary>An MP3 decoded to 32-bit float samples.</summary>
    public class Mp3FileReader : WaveStream
    {
        readonly MpegFile mpeg;
        readonly WaveFormat format;

        public Mp3FileReader(Stream inputStream)
        {
            mpeg = new MpegFile(inputStream);
            format = WaveFormat.CreateIeeeFloatWaveFormat(mpeg.SampleRate, mpeg.Channels);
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

    /// <summary>An MP3 or WAV file read as float samples.</summary>
    public class AudioFileReader : ISampleProvider
    {
        readonly ISampleProvider samples;

        public AudioFileReader(string fileName)
        {
            var reader = Path.GetExtension(fileName).Equals(".mp3", StringComparison.OrdinalIgnoreCase)
                ? new Mp3FileReader(File.OpenRead(fileName)) : (WaveStream)new WaveFileReader(fileName);
            samples = reader.ToSampleProvider();
        }

        public WaveFormat WaveFormat { get { return samples.WaveFormat; } }

        public int Read(float[] buffer, int offset, int count) { return samples.Read(buffer, offset, count); }
    }
}
