// Stand-in for the Rhino host's viewport and command line, which these machines lack: drawing writes one
// line per mesh, and a script writes the command it was given. It is not the real program.
using System;
using System.IO;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayMaterial
    {
        public string TextureFile;
        public double Transparency;

        public DisplayMaterial() { }

        public DisplayMaterial(DisplayMaterial other)
        {
            TextureFile = other.TextureFile;
            Transparency = other.Transparency;
        }

        public bool SetBitmapTexture(string filename, bool front)
        {
            TextureFile = filename;
            return true;
        }
    }

    public class DisplayPipeline
    {
        readonly TextWriter output;

        public DisplayPipeline(TextWriter output) { this.output = output; }

        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material)
        {
            output.WriteLine("draw mesh: {0} vertices, {1} faces, texture {2}, transparency {3}",
                mesh.Vertices.Count, mesh.Faces.Count, material.TextureFile, material.Transparency);
        }
    }
}

namespace Rhino
{
    public static class RhinoApp
    {
        public static bool RunScript(string script, bool echo)
        {
            Console.WriteLine("run script: " + script);
            return true;
        }
    }
}
