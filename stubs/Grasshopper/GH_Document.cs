// Stand-in for the Grasshopper host, which these machines lack: the document that holds the components and
// their wires and runs the solutions. It is not the real program.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Grasshopper.Kernel
{
    public class GH_Document
    {
        public delegate void GH_ScheduleDelegate(GH_Document doc);

        public readonly List<GH_Component> Objects = new List<GH_Component>();
        /// <summary>Raised when a solution has ended, so that the host can show the outputs.</summary>
        public event Action<GH_Document> SolutionEnd;
        /// <summary>Where previews are drawn.</summary>
        public Rhino.Display.DisplayPipeline Display = new Rhino.Display.DisplayPipeline(Console.Out);

        readonly object solutionLock = new object();
        readonly List<GH_ScheduleDelegate> scheduled = new List<GH_ScheduleDelegate>();
        Timer timer;

        public void AddObject(GH_Component component)
        {
            lock (solutionLock)
            {
                component.Document = this;
                Objects.Add(component);
            }
        }

        /// <summary>Feeds an output into an input and expires the input's component.</summary>
        public void Wire(GH_Param output, GH_Param input)
        {
            lock (solutionLock)
            {
                input.Sources.Add(output);
                Expire(input.Owner, false);
            }
        }

        /// <summary>Gives an input its values and expires its component.</summary>
        public void SetPersistentData(GH_Param input, IEnumerable<object> values)
        {
            lock (solutionLock)
            {
                input.PersistentData.Clear();
                input.PersistentData.AddRange(values);
                Expire(input.Owner, false);
            }
        }

        /// <summary>Solves the expired components, upstream first.</summary>
        public void NewSolution()
        {
            lock (solutionLock)
            {
                foreach (var component in Objects.ToList()) Solve(component);
                var ended = SolutionEnd;
                if (ended != null) ended(this);
            }
        }

        void Solve(GH_Component component)
        {
            if (!component.Expired) return;
            foreach (var source in component.Inputs.SelectMany(p => p.Sources)) Solve(source.Owner);
            component.Expired = false;
            component.Solve();
        }

        internal void Expire(GH_Component component, bool recompute)
        {
            if (recompute && !Monitor.IsEntered(solutionLock))
            {
                lock (solutionLock)
                {
                    Expire(component, false);
                    NewSolution();
                }
                return;
            }
            component.Expired = true;
            foreach (var downstream in Objects.Where(o => !o.Expired && o.Inputs.Any(p => p.Sources.Any(s => s.Owner == component))).ToList())
                Expire(downstream, false);
        }

        /// <summary>After delay ms, runs the callback, then a new solution; callbacks asked for meanwhile join it.</summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            lock (scheduled)
            {
                if (callback != null) scheduled.Add(callback);
                if (timer == null) timer = new Timer(RunSchedule, null, delay, Timeout.Infinite);
            }
        }

        void RunSchedule(object state)
        {
            lock (solutionLock)
            {
                List<GH_ScheduleDelegate> callbacks;
                lock (scheduled)
                {
                    callbacks = scheduled.ToList();
                    scheduled.Clear();
                    timer.Dispose();
                    timer = null;
                }
                foreach (var callback in callbacks) callback(this);
                NewSolution();
            }
        }

        /// <summary>Draws the preview of each component that has one.</summary>
        public void Redraw()
        {
            lock (solutionLock)
            {
                var args = new GH_PreviewArgs { Display = Display };
                foreach (var component in Objects.Where(o => o.IsPreviewCapable)) component.DrawViewportMeshes(args);
            }
        }
    }
}
