using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows;
using System.Drawing;
using NAudio.Wave;
using System.IO;
namespace MosquitoAudio
{
    /// <summary>
    /// Component that outputs the largest sample passed over since the previous scrub position.
    /// </summary>
    public class MosquitoAudioScrub : GH_Component
    {
        /// <summary>
        /// The file is decoded only on the first solve that has a file. Later changes to AudioFile
        /// have no effect while this stays true.
        /// </summary>
        bool started = false;
        List<float> peaks = new List<float>();
        /// <summary>
        /// Kept between solves, so an unchanged scrub position outputs the previous value again.
        /// </summary>
        double output = 0.0f;

        //The feed of the scrubber
        double scrub = 0.0f;
        double oldScrub = 0.0f;
        public MosquitoAudioScrub()
            : base("Audio Scrub", "AudioScrub", "Scrub through audio from an MP3 by Jordan Vale", "Mosquito", "Sound")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("String", "AudioFile", "The mp3 that contains the sound", GH_ParamAccess.item);
            pManager.AddNumberParameter("Double", "Scrub", "The location in the mp3 file between 0 and 1", GH_ParamAccess.item);

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Double", "Output", "The output of the audio wave at the scrub location", GH_ParamAccess.item);

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            //Get the current Scrub Position
            DA.GetData(1, ref scrub);

            //The first time load the audio data into the output list
            if (!started)
            {
                string audioFile = "";

                //The INput
                if (!DA.GetData(0, ref audioFile)) return;

                //Load the file
                var file_stream = File.OpenRead(audioFile);

                //Sample Provider
                var sampleProvider = new WaveChannel32(new Mp3FileReader(file_stream));

                //Data container
                byte[] buffer = new byte[1024 * 16];
                int bytesRead = 0;



                //While the end of the file hasn't been reached
                while (sampleProvider.Position < sampleProvider.Length)
                {
                    //Read the length of the current file and loop for that
                    bytesRead = sampleProvider.Read(buffer, 0, buffer.Length);
                    //Add to the list every 4 bytes
                    for (int i = 0; i < (bytesRead / 4); i++)
                    {
                        peaks.Add(BitConverter.ToSingle(buffer, i * 4));
                    }




                }
                sampleProvider.Dispose();
                file_stream.Dispose();

                started = true;
            }

            //Write the output from the range of samples from the scrub position since the last solution
            int from = (int)((peaks.Count - 1) * oldScrub);
            int to = (int)((peaks.Count-1) * scrub);
            // The value is reset whenever the indices differ, including when scrubbing backwards.
            // The loop below then runs only when moving forward.
            if (to - from != 0) output = 0.0;
            for (int i = from; i< to; i++)
            {
                // Because the value restarts at 0, a range of only negative samples outputs 0.
                if (output <= peaks[i]) output = peaks[i];
            }


            DA.SetData(0, output);

            //Set the oldScrub
            if (oldScrub != scrub) oldScrub = scrub;
            
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("E30D9900-DAEC-4da5-B631-6EE3DE23A928"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ClassLibrary1.Properties.Resources.AudioScrub;
            }
        }
    }
}
