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

        /// <summary>A copy of a data file of its own, which no other test holds open.</summary>
        public static string Copy(string name)
        {
            string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(name));
            File.Copy(Data(name), copy);
            return copy;
        }

        /// <summary>True when nothing in this process holds the file open.</summary>
        public static bool Closed(string path)
        {
            try { File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose(); return true; }
            catch (IOException) { return false; }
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
