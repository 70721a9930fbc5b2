/*
 * Checks the EXIF reader and the material display component through Host. The EXIF tests read a
 * folder of sample photos and compare every output as text. The material test installs a display
 * pipeline that writes one line per drawn mesh and compares those lines.
 */
using System;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class ImageTests
    {
        [Fact]
        public void ExifListsOneEntryPerFileInLine()
        {
            var host = new Host();
            var exif = host.Add<MosquitoEXIF.MosquitoEXIF>();
            host.Set(exif, "Folder", Host.Data("photos"));
            host.Doc.NewSolution();

            var titles = Host.Out(exif, "Title").Cast<string>().ToList();
            // Output order follows the folder, so titles are compared sorted. at() looks up an
            // output by a title's position, which needs every output to hold one entry per file,
            // as the next line checks.
            Assert.Equal(new[] { "full.jpg", "north.jpg", "plain.jpg", "shot.png" }, titles.OrderBy(t => t));
            Func<string, string, object> at = (output, title) => Host.Out(exif, output)[titles.IndexOf(title)];
            foreach (var output in exif.Outputs) Assert.Equal(4, Host.Out(exif, output.NickName).Count);

            Assert.Equal("2024:05:01 10:30:00", at("Date", "full.jpg"));
            // Latitude and longitude are signed decimal degrees, so south and west come out
            // negative.
            Assert.Equal(-33.8568, double.Parse((string)at("Latitude", "full.jpg")), 3);
            Assert.Equal(-70.6483, double.Parse((string)at("Longitude", "full.jpg")), 3);
            Assert.Equal("1250.5", at("Altitude", "full.jpg"));
            Assert.Equal("Ana Lima", at("Author", "full.jpg"));
            Assert.Equal("-1.25", at("Brightness", "full.jpg"));
            Assert.Equal("0.004", at("Exposure", "full.jpg"));
            Assert.Equal("2.8", at("FNumber", "full.jpg"));
            Assert.Equal("35", at("FocalLen", "full.jpg"));
            Assert.Equal("200", at("ISO", "full.jpg"));
            // Shutter is the APEX value, log2 of one over the exposure: 0.004 s is 1/250, giving
            // about 7.966.
            Assert.Equal(Math.Log(250, 2), double.Parse((string)at("Shutter", "full.jpg")), 3);
            Assert.Equal("Canon EOS 5D", at("Device", "full.jpg"));
            Assert.Equal(Path.Combine(Host.Data("photos"), "full.jpg"), at("FilePath", "full.jpg"));

            Assert.Equal(48.8584, double.Parse((string)at("Latitude", "north.jpg")), 3);
            Assert.Equal(2.2945, double.Parse((string)at("Longitude", "north.jpg")), 3);
            Assert.Equal("0", at("Altitude", "north.jpg"));
            Assert.Equal("Nikon", at("Device", "north.jpg"));
            // A missing text field reads "null".
            Assert.Equal("null", at("Date", "north.jpg"));

            // Files without EXIF, a PNG among them, still get an entry: text outputs read "null"
            // and numeric ones "0".
            foreach (var plain in new[] { "plain.jpg", "shot.png" })
            {
                Assert.Equal("null", at("Device", plain));
                Assert.Equal("0", at("Latitude", plain));
                Assert.Equal("0", at("ISO", plain));
            }
        }

        [Fact]
        public void ExifWithoutAFolderOutputsNothing()
        {
            var host = new Host();
            var exif = host.Add<MosquitoEXIF.MosquitoEXIF>();
            host.Doc.NewSolution();
            // With no Folder input every output stays empty.
            Assert.All(exif.Outputs, o => Assert.Empty(Host.Out(exif, o.NickName)));
        }

        static string Draw(Host host, SonicMat.SonicMat mat, params object[] textures)
        {
            // Each call installs a new writer as the document's display, so the returned text
            // holds only this solution's draws.
            var drawn = new StringWriter();
            host.Doc.Display = new Rhino.Display.DisplayPipeline(drawn);
            host.Set(mat, "M", textures);
            host.Doc.NewSolution();
            return drawn.ToString();
        }

        [Fact]
        public void MaterialDrawsEachMeshWithItsOwnTextureAndTransparency()
        {
            var host = new Host();
            var mat = host.Add<SonicMat.SonicMat>();
            host.Set(mat, "S", Brep.CreateFromSurface(new Surface(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0))),
                Brep.CreateFromSurface(new Surface(new Point3d(5, 5, 0), new Point3d(6, 5, 0), new Point3d(5, 6, 0))));
            host.Set(mat, "T", 0.5);
            // Each Brep becomes one four-vertex quad, and textures pair with the Breps in order.
            Assert.Equal("draw mesh: 4 vertices, 1 faces, texture a.png, transparency 0.5" + Environment.NewLine +
                "draw mesh: 4 vertices, 1 faces, texture b.png, transparency 0.5" + Environment.NewLine, Draw(host, mat, "a.png", "b.png"));

            host.Set(mat, "T", 0.0);
            // A transparency of 0 is drawn as 0.01.
            Assert.Contains("transparency 0.01", Draw(host, mat, "a.png", "b.png"));
            // With one texture for two Breps, only one mesh is drawn.
            Assert.Equal(1, Draw(host, mat, "a.png").Split('\n').Count(l => l.StartsWith("draw mesh")));
        }
    }
}
