using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Grasshopper.Kernel;

namespace Tests
{
    /// <summary>Does the host's part: places components in a document, gives them inputs and reads their outputs.</summary>
    class Host
    {
        public readonly GH_Document Doc = new GH_Document();

        public Host() { Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture; }

        public T Add<T>() where T : GH_Component, new()
        {
            var component = new T();
            Doc.AddObject(component);
            return component;
        }

        public void Set(GH_Component component, string input, params object[] values)
        {
            Doc.SetPersistentData(component.Input(input), values);
        }

        public static List<object> Out(GH_Component component, string output)
        {
            return component.Output(output).VolatileData.AllData().ToList();
        }

        /// <summary>The items of each branch of an output.</summary>
        public static List<List<object>> Branches(GH_Component component, string output)
        {
            var tree = component.Output(output).VolatileData;
            return Enumerable.Range(0, tree.BranchCount).Select(b => tree.Branch(b).ToList()).ToList();
        }

        public static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        /// <summary>Waits up to ten seconds for a condition that background solutions make true.</summary>
        public static bool Within(Func<bool> condition)
        {
            for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.ElapsedMilliseconds < 10000; Thread.Sleep(20))
                if (condition()) return true;
            return false;
        }
    }
}
