/*
 * Turns a changing input into a meter level that jumps to values inside a trigger window and
 * otherwise falls back toward a resting value. While Active is true, each solution schedules the
 * next one a short delay later, and the scheduled callback expires the component, so the level
 * keeps stepping without any new input. The current level is kept in a field, so every step builds
 * on the result of the previous solution.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows;
using System.Drawing;


namespace MosquitoAudio
{
    public class MosquitoLevels : GH_Component
    {
        double input = 0.0f;
        /// <summary>
        /// Milliseconds between scheduled solutions.
        /// </summary>
        int delay = 10;

        double trigger_hi = 0f;
        double trigger_lo = 0f;
        double settle = 0f;
        double speed = 0f;
        bool active = false;

        //Current roaming
        double roaming = 0f;

        public MosquitoLevels()
            : base("Levels", "Levels", "Metering levels for Audio Samples and Other cool stuff by Jordan Vale", "Mosquito", "Sound")
        {
        }





        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Double", "Input", "The changing level values", GH_ParamAccess.item);
            pManager.AddNumberParameter("Double", "Trigger_hi", "The value that triggers the level meter to jump", GH_ParamAccess.item);
            pManager.AddNumberParameter("Double", "Trigger_lo", "The value that triggers the level meter to jump", GH_ParamAccess.item);
            pManager.AddNumberParameter("Double", "Settle", "Base value that the levels should fall back down to", GH_ParamAccess.item);
            pManager.AddNumberParameter("Double", "Speed", "How fast should the level meter fall off", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Boolean", "Active", "Turn Level on?", GH_ParamAccess.item);



        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Double", "Level", "The output value for the level", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Any missing input ends the solution before the next one is scheduled, which stops
            // the repeating loop.
            if (!DA.GetData(0, ref input)) return;
            if (!DA.GetData(1, ref trigger_hi)) return;
            if (!DA.GetData(2, ref trigger_lo)) return;
            if (!DA.GetData(3, ref settle)) return;
            if (!DA.GetData(4, ref speed)) return;
            if (!DA.GetData(5, ref active)) return;


            if (active)
            {
                //Do it every x amount
                OnPingDocument().ScheduleSolution(delay, ScheduleDelegate);
                //Change the output based on the change in Input
                if (roaming > settle)
                {
                    // Example: with settle 0 and speed 0.1, a level of 0.35 steps to 0.25, 0.15
                    // and 0.05, then to -0.05, which the clamp below lifts to 0.
                    roaming -= speed;
                }

                if (roaming < settle)
                {
                    roaming = settle;
                }

                // Both bounds are strict and the check runs after the decay, so an input of 0.8
                // with a window of 0.5 to 1 is output as 0.8, undiminished in this step.
                if (trigger_lo < input && trigger_hi > input)
                {
                    roaming = input;
                }
                DA.SetData(0, roaming);

            }


        }

        private void ScheduleDelegate(GH_Document doc)
        {
            // False marks the component as expired without starting a new solution, because the
            // scheduled one is already about to run.
            ExpireSolution(false);
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("3B82584D-48C1-457a-A50D-31AE1C71F3EA"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ClassLibrary1.Properties.Resources.Levels24;
            }
        }
    }
}
