// The start: does the host's part for the plug-in. It reads commands, one a line, from standard input:
//   add NICK                  place a component
//   set NICK.INPUT VALUE      give an input a value (on a list input, items separated by ';')
//   wire NICK.OUTPUT NICK.INPUT
//   solve                     run a new solution
//   wait MS                   let scheduled and expired solutions run for MS milliseconds
// After each solution it prints every output whose value changed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Grasshopper.Kernel;
using Rhino.Geometry;

/// <summary>
/// Runs the plug-in's components from typed commands, the way a host would. Main reads one command
/// per line and applies it to a single GH_Document, keeping components by nickname in placed. Every
/// finished solution raises SolutionEnd, which calls PrintChanges; this also happens for solutions
/// started by the document's timer. PrintChanges formats each output with Format and compares it
/// with the text stored in shown, so only outputs whose text changed are printed.
/// </summary>
static class Program
{
    static readonly GH_Document doc = new GH_Document();
    static readonly Dictionary<string, GH_Component> placed = new Dictionary<string, GH_Component>();
    static readonly Dictionary<GH_Param, string> shown = new Dictionary<GH_Param, string>();

    static void Main()
    {
        // The invariant culture makes int.Parse and the number formatting in Format use dots,
        // whatever the machine's locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        // The components, found as the host finds them: public, non-abstract GH_Component types of the plug-in.
        var kinds = typeof(MosquitoEXIF.MosquitoEXIF).Assembly.GetTypes()
            .Where(t => t.IsPublic && !t.IsAbstract && typeof(GH_Component).IsAssignableFrom(t))
            .Select(t => (GH_Component)Activator.CreateInstance(t)).ToDictionary(c => c.NickName, c => c.GetType());
        // Scheduled solutions also end here, so their changes print even while the loop sleeps in
        // wait.
        doc.SolutionEnd += d => PrintChanges();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // The limit of three parts keeps the rest of a set command whole, so a value may
            // contain spaces, as surface corners do.
            var words = line.Trim().Split(new[] { ' ' }, 3);
            try
            {
                switch (words[0])
                {
                    case "add":
                        var component = (GH_Component)Activator.CreateInstance(kinds[words[1]]);
                        // A second add of the same kind overwrites this name entry, so Find
                        // reaches only the newest instance, while the document keeps both.
                        placed[component.NickName] = component;
                        doc.AddObject(component);
                        Console.WriteLine("{0}: {1} > {2}, \"{3}\", icon {4}x{5}", component.Name, component.Category,
                            component.SubCategory, component.Description, component.Icon_24x24.Width, component.Icon_24x24.Height);
                        break;
                    case "set":
                        var input = Find(words[1], false);
                        // A list input takes "1;2;3" as three items; any other input takes the
                        // whole text as one item.
                        var items = input.Access == GH_ParamAccess.list ? words[2].Split(';') : new[] { words[2] };
                        doc.SetPersistentData(input, items.Select(v => Read(input.Kind, v.Trim())).ToList());
                        break;
                    case "wire":
                        doc.Wire(Find(words[1], true), Find(words[2], false));
                        break;
                    case "solve":
                        doc.NewSolution();
                        break;
                    case "wait":
                        // The main thread sleeps here, so timer-scheduled solutions can run on
                        // their own thread during the wait.
                        Thread.Sleep(int.Parse(words[1]));
                        break;
                    default:
                        // Blank lines and lines starting with # are skipped silently.
                        if (words[0].Length > 0 && !words[0].StartsWith("#")) Console.WriteLine("unknown command: " + line);
                        break;
                }
            }
            catch (Exception e)
            {
                // A bad nickname, a missing part or a parse failure only prints this message, and
                // the loop then reads the next line.
                Console.WriteLine("error: " + e.Message);
            }
        }
    }

    static GH_Param Find(string name, bool output)
    {
        var parts = name.Split('.');
        // Names have the form "NICK.PARAM", and parts[1] is the parameter nickname.
        return output ? placed[parts[0]].Output(parts[1]) : placed[parts[0]].Input(parts[1]);
    }

    /// <summary>Reads a typed-in value by the input's kind.</summary>
    static object Read(GH_ParamKind kind, string text)
    {
        switch (kind)
        {
            case GH_ParamKind.Number: return double.Parse(text, CultureInfo.InvariantCulture);
            case GH_ParamKind.Integer: return int.Parse(text);
            case GH_ParamKind.Boolean: return bool.Parse(text);
            case GH_ParamKind.Point: var p = Numbers(text); return new Point3d(p[0], p[1], p[2]);
            case GH_ParamKind.Vector: var v = Numbers(text); return new Vector3d(v[0], v[1], v[2]);
            case GH_ParamKind.Surface:
            case GH_ParamKind.Brep:
                // Corners are space-separated "x,y,z" triples, e.g. "0,0,0 1,0,0 0,1,0"; only the
                // first three are used.
                var corners = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Numbers)
                    .Select(c => new Point3d(c[0], c[1], c[2])).ToArray();
                var surface = new Surface(corners[0], corners[1], corners[2]);
                return kind == GH_ParamKind.Surface ? (object)surface : Brep.CreateFromSurface(surface);
            default: return text;
        }
    }

    static double[] Numbers(string text)
    {
        // "1,2,3" gives [1, 2, 3]; with fewer than three numbers, Read fails on its index.
        return text.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
    }

    static void PrintChanges()
    {
        foreach (var output in placed.Values.SelectMany(c => c.Outputs))
        {
            string text = Format(output);
            string before;
            shown.TryGetValue(output, out before);
            // A missing entry counts as empty text, so an output that stays empty is never
            // printed.
            if (text == (before ?? "")) continue;
            shown[output] = text;
            Console.WriteLine("{0}.{1} = {2}", output.Owner.NickName, output.NickName, text.Length == 0 ? "(none)" : text);
        }
    }

    /// <summary>An item alone, a list in brackets, a tree of several branches a branch a line.</summary>
    static string Format(GH_Param output)
    {
        var tree = output.VolatileData;
        // An item output with exactly one value prints it bare; any other branch prints as "[a,
        // b]".
        Func<int, string> branch = b => output.Access == GH_ParamAccess.item && tree.Branch(b).Count == 1
            ? Convert.ToString(tree.Branch(b)[0]) : "[" + string.Join(", ", tree.Branch(b)) + "]";
        // Only a single branch at path {0} prints inline; other trees print one "\n  {i} ..." line
        // per branch, and a tree with no branches prints as "(none)".
        if (tree.BranchCount == 1 && tree.Paths[0].Index == 0) return branch(0);
        return string.Concat(Enumerable.Range(0, tree.BranchCount).Select(b => "\n  " + tree.Paths[b] + " " + branch(b)));
    }
}
