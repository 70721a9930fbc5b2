/*
 * Checks the audio components against a short MP3 tone through Host. Playback and level smoothing
 * keep solving the document after NewSolution returns, so tests collect outputs in SolutionEnd
 * handlers, guard the lists with locks and wait with Host.Within. Tests that check the file is
 * released afterwards use a private copy of the tone; the others share the data file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MosquitoAudio;
using Xunit;

namespace Tests
{
    public class SoundTests
    {
        static readonly string Tone = Host.Data("tone.mp3");

        /// <summary>Levels with a band from 0.5 to 1, settling at 0.1 by 0.1 a solution; records each level output.</summary>
        static MosquitoLevels Levels(Host host, List<double> seen)
        {
            var levels = host.Add<MosquitoLevels>();
            host.Set(levels, "Trigger_hi", 1.0);
            host.Set(levels, "Trigger_lo", 0.5);
            host.Set(levels, "Settle", 0.1);
            host.Set(levels, "Speed", 0.1);
            host.Set(levels, "Active", true);
            host.Doc.SolutionEnd += d =>
            {
                var level = Host.Out(levels, "Level");
                // Records the first Level item only when it differs from the last recorded one by
                // more than 1e-9, so seen lists each distinct step and skips repeated solutions at
                // the same level.
                lock (seen) if (level.Count > 0 && (seen.Count == 0 || Math.Abs(seen.Last() - (double)level[0]) > 1e-9)) seen.Add((double)level[0]);
            };
            return levels;
        }

        [Fact]
        public void LevelJumpsInsideTheBandThenFallsToSettle()
        {
            var host = new Host();
            var seen = new List<double>();
            var levels = Levels(host, seen);
            // 1.0, on the band's upper edge, leaves the level at the settle value 0.1; 0.8, inside
            // the band, is taken at once.
            host.Set(levels, "Input", 1.0);
            host.Doc.NewSolution();
            host.Set(levels, "Input", 0.8);
            host.Doc.NewSolution();
            Assert.True(Host.Within(() => { lock (seen) return seen.Count > 0 && seen.Last() == 0.8; }));
            // No NewSolution follows: the component keeps solving, stepping down by Speed 0.1 each
            // time until it reaches Settle.
            host.Set(levels, "Input", 0.2);
            Assert.True(Host.Within(() => { lock (seen) return Math.Abs(seen.Last() - 0.1) < 1e-9; }));
            // Rounding to six places absorbs floating-point drift in the stepped values.
            lock (seen) Assert.Equal(new[] { 0.1, 0.8, 0.7, 0.6, 0.5, 0.4, 0.3, 0.2, 0.1 }, seen.Select(v => Math.Round(v, 6)));

            host.Set(levels, "Active", false);
            // Turning Active off empties the Level output.
            Assert.True(Host.Within(() => Host.Out(levels, "Level").Count == 0));
        }

        [Fact]
        public void AudioWaveKeepsEverySkipthSampleOfEachRead()
        {
            var host = new Host();
            var wave = host.Add<MosquitoAudioWave>();
            string tone = Host.Copy("tone.mp3");
            host.Set(wave, "AudioFile", tone);
            host.Doc.NewSolution();
            var peaks = Host.Out(wave, "Peak");
            var points = Host.Out(wave, "Points").Cast<Rhino.Geometry.Point3d>().ToList();
            long length = (long)Host.Out(wave, "Length").Single();
            // Length is a whole multiple of 8, and each started block of 16384 gives five peaks at
            // the default Skip: a length of 40000 needs three blocks and 15 peaks.
            Assert.Equal(0, length % 8);
            Assert.Equal((int)Math.Ceiling(length / 16384.0) * 5, peaks.Count);
            Assert.Equal(peaks.Count, points.Count);
            // Point i lies at X = XOffset × i, 0.001 by default, with its peak as Z.
            Assert.Equal(0.001 * 10, points[10].X, 4);
            Assert.Equal((float)peaks[10], points[10].Z, 6);
            Assert.InRange(peaks.Cast<float>().Max(Math.Abs), 0.8, 1.1);

            host.Set(wave, "XOffset", 0.01);
            // With Skip 2000 each block keeps three samples instead of five.
            host.Set(wave, "Skip", 2000.0);
            host.Doc.NewSolution();
            Assert.Equal(0.01 * 10, Host.Out(wave, "Points").Cast<Rhino.Geometry.Point3d>().ElementAt(10).X, 4);
            Assert.Equal((int)Math.Ceiling(length / 16384.0) * 3, Host.Out(wave, "Peak").Count);
            // The file is no longer held open once the solution ends.
            Assert.True(Host.Closed(tone));
        }

        [Fact]
        public void ScrubGivesTheLargestSamplePassedOver()
        {
            var host = new Host();
            var scrub = host.Add<MosquitoAudioScrub>();
            host.Set(scrub, "AudioFile", Tone);
            Func<double, double> at = position =>
            {
                host.Set(scrub, "Scrub", position);
                host.Doc.NewSolution();
                return (double)Host.Out(scrub, "Output").Single();
            };
            // Positions are visited in this order and each is solved once; the ranges are those
            // expected for this tone file.
            Assert.InRange(at(0.5), 0.8, 1.0);
            Assert.InRange(at(0.9), 0.05, 0.15);
            Assert.Equal(0, at(0.2));
        }

        [Fact]
        public void PlayReportsPeaksAsTheFilePlaysAndRestartsFromTheBeginning()
        {
            var host = new Host();
            var play = host.Add<MosquitoAudioPlay>();
            var seen = new List<double>();
            host.Doc.SolutionEnd += d => { lock (seen) seen.Add((double)Host.Out(play, "Peak").Single()); };
            string tone = Host.Copy("tone.mp3");
            host.Set(play, "AudioFile", tone);
            host.Set(play, "Play", true);
            host.Doc.NewSolution();
            // The first solution reports exactly 5.0; later entries come from solutions that
            // playback starts without further NewSolution calls.
            lock (seen) Assert.Equal(new[] { 5.0 }, seen);
            // Waits until playback reaches the quiet end of the tone; the first played peak is
            // loud.
            Assert.True(Host.Within(() => { lock (seen) return seen.Count > 1 && seen.Last() < 0.15; }));
            lock (seen) Assert.InRange(seen[1], 0.8, 1.0);

            host.Set(play, "Play", false);
            host.Doc.NewSolution();
            // Stopping releases the file at once. The first sleep lets a solution already under
            // way finish before counting, and the second shows that no more arrive.
            Assert.True(Host.Closed(tone));
            Thread.Sleep(300);
            int stopped;
            lock (seen) stopped = seen.Count;
            Thread.Sleep(300);
            lock (seen) Assert.Equal(stopped, seen.Count);

            host.Set(play, "Play", true);
            host.Doc.NewSolution();
            // The entry at stopped belongs to the restart's own solution; the one after is loud
            // again, so playback began from the start.
            Assert.True(Host.Within(() => { lock (seen) return seen.Count >= stopped + 2; }));
            lock (seen) Assert.InRange(seen[stopped + 1], 0.8, 1.0);
        }

        [Fact]
        public void LevelsFollowThePlayedPeaks()
        {
            var host = new Host();
            var play = host.Add<MosquitoAudioPlay>();
            var seen = new List<double>();
            var levels = Levels(host, seen);
            // Play's Peak output feeds the levels' Input through a wire.
            host.Doc.Wire(play.Output("Peak"), levels.Input("Input"));
            host.Set(play, "AudioFile", Tone);
            host.Set(play, "Play", true);
            host.Doc.NewSolution();
            // More than three distinct levels ending at the settle value 0.1 show the level rose
            // with the played peaks and fell back.
            Assert.True(Host.Within(() => { lock (seen) return seen.Count > 3 && Math.Abs(seen.Last() - 0.1) < 1e-9; }));
            lock (seen)
            {
                Assert.Contains(seen, v => v > 0.8 && v < 1);
                Assert.Contains(seen, v => v < 0.8 && v > 0.1);
            }
            // Both components are switched off so no further solutions follow the test.
            host.Set(levels, "Active", false);
            host.Set(play, "Play", false);
            host.Doc.NewSolution();
        }
    }
}
