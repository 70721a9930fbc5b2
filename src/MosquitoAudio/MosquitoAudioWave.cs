/*
 * Decodes an MP3 into 32-bit float samples and turns a thinned subset of them into values and
 * points that describe the waveform. The whole file is read in one solution, through repeated
 * fixed-size buffer reads. From each read, only every Skip-th float in that buffer is kept. Each
 * kept sample becomes both a value and a point whose height is the sample and whose X advances by
 * XOffset, so the points trace the wave from left to right.
 */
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
    public class MosquitoAudioWave : GH_Component
    {
        public MosquitoAudioWave()
            : base("Audio Wave", "AudioWave", "Extract the audio wave from an MP3 by Jordan Vale", "Mosquito", "Sound")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("String", "AudioFile", "The mp3 that contains the sound", GH_ParamAccess.item);
            pManager.AddNumberParameter("Double", "XOffset", "The X offset for the Points: the default is 0.001", GH_ParamAccess.item);
            pManager.AddNumberParameter("Double", "Skip", "The Average number of frames to skip, WARNING: the default is 1000 " +
                "anything below this for a 5 min audio file could crash Rhino", GH_ParamAccess.item);

            // Both can be left unconnected, and SolveInstance then keeps its hard-coded defaults.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Double", "Peak", "The Peaks of a wave form", GH_ParamAccess.list);
            pManager.AddPointParameter("Point", "Points", "The Points that make up the wave", GH_ParamAccess.list);
            pManager.AddNumberParameter("Double", "Length", "The Length of a wave form", GH_ParamAccess.list);

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            //The Defaults
            double XOffset = 0.001f;
            // Skip is tested with a modulo on the buffer index i, which restarts at 0 on every
            // read. A full 16 KB read holds 4096 floats, so with 1000 the indices 0, 1000, 2000,
            // 3000 and 4000 are kept, five per read. Across a read boundary the gap is only 96
            // floats.
            double Skip = 1000;

            //Needed
            string audioFile = "";

            float X = 0f;

            //The Points that will be output
            List<float> sampleP = new List<float>();
            List<Point3d> points = new List<Point3d>();



            //The Inputs
            if (!DA.GetData(0, ref audioFile)) return;
            DA.GetData(1, ref XOffset);
            DA.GetData(2, ref Skip);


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
                    //Every Skip iterations
                    if (i % Skip == 0)
                    {
                        //Add the vertex point the list of peaks
                        sampleP.Add(BitConverter.ToSingle(buffer, i * 4));
                        // Z carries the sample and Y stays 0, so the curve lies in the XZ plane; X
                        // is a running value that carries on across all reads.
                        points.Add(new Point3d(X, 0.0f, sampleP[sampleP.Count-1]));
                        //Offset the X position to finish the wave
                        X += ((float)XOffset);

                    }
                }

                


            }
           

            //Set the data outputs
            DA.SetDataList(0, sampleP);
            DA.SetDataList(1, points);
            // Length is the provider's total size in bytes, not a count of samples or points.
            DA.SetData(2, sampleProvider.Length);
            sampleProvider.Dispose();
            file_stream.Dispose();


        }
        public override Guid ComponentGuid
        {
            get { return new Guid("CCEFC9CF-9912-4d47-BB9C-C6658B420A85"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ClassLibrary1.Properties.Resources.AudioWave24;
            }
        }
    }
}
