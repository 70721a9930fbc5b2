/*
 * Streams an audio file to the default output device and reports its live peak level to the
 * canvas. The Play input acts as a switch: when it turns true, the file is opened, wrapped in a
 * metering provider and played, and when it turns false, the device and reader are stopped and
 * released. The started flag holds its value between those two changes. Each metering event stores
 * a new peak and re-runs the solution, so the output follows the audio while it plays.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows;
using System.Drawing;
using NAudio;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
namespace MosquitoAudio
{
    public class MosquitoAudioPlay : GH_Component
    {
        bool play = false;
        bool started = false;
        /// <summary>
        /// Sent to the output until the first metering event replaces it.
        /// </summary>
        double peak = 5.0;
        WaveOut waveOut = new WaveOut();
        AudioFileReader inputStream;
        string file = "";

        public MosquitoAudioPlay()
            : base("Audio Play", "Play", "Play the audio wave from an MP3 by Jordan Vale", "Mosquito", "Sound")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("String", "AudioFile", "The mp3 that contains the sound", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Boolean", "Play", "Play the MP3 file?", GH_ParamAccess.item);

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Double", "Peak", "The Peaks of a wave form", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //The Inputs
            if (!DA.GetData(1, ref play)) return;

            // started stops repeated solutions, including the ones triggered by metering below,
            // from reopening the file while Play stays true.
            if (!started && play)
            {

                if (!DA.GetData(0, ref file)) return;

                //Lock the solution
                started = true;

                //Getting the wave file
                inputStream = new AudioFileReader(file);

                waveOut = new WaveOut();
                MeteringSampleProvider meter = new MeteringSampleProvider(inputStream);

                meter.StreamVolume += (s2, e2) =>
                {
                    // Index 0 takes only the first channel's maximum for the block just metered.
                    peak = e2.MaxSampleValues[0];
                    // Re-running the solution is what publishes the new peak, and the branch above
                    // is skipped because started is already true.
                    ExpireSolution(true);
                };
                waveOut.Init(new SampleToWaveProvider(meter));

                //Start the composition
                waveOut.Play();

            }
            // Clearing started means the next true Play reopens the file from the beginning, so
            // the device and the file are released here.
            if (started && !play)
            {
                waveOut.Stop();
                waveOut.Dispose();
                inputStream.Dispose();
                started = false;
            }

            DA.SetData(0, peak);

        }
        public override Guid ComponentGuid
        {
            get { return new Guid("10BB1F3D-670A-4bec-AFAE-88E0EBC4636F"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ClassLibrary1.Properties.Resources.play24;
            }
        }
    }
}
