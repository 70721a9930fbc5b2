/*
 * Xunit tests that drive two components through a Host, one reading Vasari analysis CSV files and
 * one tracing rays through refracting surfaces. Each test adds a component, sets named inputs,
 * runs a new solution and reads the output branches by parameter name. Refract builds a shared
 * two-ray scene, and AngleToVertical measures how far a direction leans from straight down.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Threading;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class VectorTests
    {
        [Fact]
        public void VasariCsvGivesOneBranchPerRowWhateverTheLineEnds()
        {
            // Each line-ending style must still give exactly two data rows after the three header
            // lines.
            foreach (var end in new[] { "\n", "\r", "\r\n" })
            {
                var host = new Host();
                // The culture is set to one whose decimal separator is a comma, so the check shows
                // that "1.5" still reads as 1.5.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var csv = host.Add<MosquitoVasariCSV.MosquitoVasariCSV>();
                string file = Path.GetTempFileName();
                // The text also ends with a line break, so a trailing empty line must not produce
                // an extra branch.
                File.WriteAllText(file, string.Join(end, "Vasari", "Analysis", "id,value,x,y,z,nx,ny,nz", "0,1.5,1,2,3,0,0,1", "1,2.5,4,5,6,0,1,0") + end);
                host.Set(csv, "V", file);
                host.Doc.NewSolution();

                Assert.Equal(new[] { new Point3d(1, 2, 3), new Point3d(4, 5, 6) }, Host.Branches(csv, "P").Select(b => (Point3d)b.Single()));
                Assert.Equal(new[] { 1.5, 2.5 }, Host.Branches(csv, "A").Select(b => (double)b.Single()));
                Assert.Equal(new[] { new Vector3d(0, 0, 1), new Vector3d(0, 1, 0) }, Host.Branches(csv, "N").Select(b => (Vector3d)b.Single()));
            }
        }

        /// <summary>
        /// Both rays fall 10 in z while moving 5 in x, so they hit every surface at atan(0.5) from
        /// vertical. Each surface is a flat square at the given height. A null solid leaves the
        /// Solid input unset.
        /// </summary>
        static SonicRefract.MosquitoRefract Refract(Host host, bool? solid, params double[] surfaceHeights)
        {
            var refract = host.Add<SonicRefract.MosquitoRefract>();
            host.Set(refract, "SourcePts", new Point3d(0, 0, 5), new Point3d(1, 0, 5));
            host.Set(refract, "TargetPts", new Point3d(5, 0, -5), new Point3d(6, 0, -5));
            host.Set(refract, "Surfaces", surfaceHeights.Select(z => (object)new Surface(new Point3d(-10, -10, z), new Point3d(10, -10, z), new Point3d(-10, 10, z))).ToArray());
            host.Set(refract, "Ni", 1.0);
            host.Set(refract, "Nr", 1.5);
            if (solid.HasValue) host.Set(refract, "Solid", solid.Value);
            host.Doc.NewSolution();
            return refract;
        }

        static double AngleToVertical(object vector)
        {
            var v = (Vector3d)vector;
            // Gives 0 for (0,0,-1) and a positive angle when the vector leans toward +x.
            return Math.Atan2(v.X, -v.Z);
        }

        [Fact]
        public void RefractionBendsEachRayAtTheSurface()
        {
            var refract = Refract(new Host(), null, 0);

            var points = Host.Branches(refract, "Points");
            Assert.Equal(2, points.Count);
            // The ray from (0,0,5) toward (5,0,-5) crosses z=0 halfway, at x=2.5.
            Assert.Equal(new object[] { new Point3d(0, 0, 5), new Point3d(2.5, 0, 0) }, points[0]);
            Assert.Equal(new object[] { new Point3d(1, 0, 5), new Point3d(3.5, 0, 0) }, points[1]);
            var vectors = Host.Branches(refract, "Vectors")[0];
            Assert.Equal(new Vector3d(2.5, 0, -5), vectors[0]);
            // Snell's law from index 1 into 1.5: sin(r) = sin(atan 0.5) / 1.5.
            Assert.Equal(Math.Asin(Math.Sin(Math.Atan(0.5)) / 1.5), AngleToVertical(vectors[1]), 6);
            Assert.Equal(((Vector3d)vectors[0]).Length, ((Vector3d)vectors[1]).Length, 6);
            // The source point has a zero normal and surface index -1.
            Assert.Equal(new object[] { new Vector3d(0, 0, 0), new Vector3d(0, 0, 1) }, Host.Branches(refract, "Normals")[0]);
            Assert.Equal(new object[] { -1, 0 }, Host.Branches(refract, "SrfInd")[0]);
            Assert.Equal(Math.Asin(Math.Sin(Math.Atan(0.5)) / 1.5), (double)Host.Branches(refract, "Ang")[0][1], 6);
            var curve = (Polyline)Host.Out(refract, "Curves")[0];
            Assert.Equal(3, curve.Count);
            Assert.Equal(new Point3d(0, 0, 5), curve[0]);
        }

        [Fact]
        public void ASolidBendsTheRayBackAtItsSecondFace()
        {
            var solid = Host.Branches(Refract(new Host(), true, 0, -2), "Vectors")[0];
            Assert.Equal(3, solid.Count);
            // Leaving the solid through its second face restores the incoming angle, atan(0.5).
            Assert.Equal(Math.Atan(0.5), AngleToVertical(solid[2]), 6);

            var thin = Refract(new Host(), false, 0, -2);
            var bent = Host.Branches(thin, "Vectors")[0];
            // Without Solid, the second surface bends the ray further toward vertical.
            Assert.True(AngleToVertical(bent[2]) < AngleToVertical(bent[1]));
            Assert.Equal(new object[] { -1, 0, 1 }, Host.Branches(thin, "SrfInd")[0]);
        }

        [Fact]
        public void PastTheCriticalAngleTheRayIsReflected()
        {
            var host = new Host();
            var refract = Refract(host, null, 0);
            // With these indices, 2.5·sin(atan 0.5) ≈ 1.118 > 1, so the ray cannot refract. It
            // reflects, and (2.5,0,-5) becomes (2.5,0,5).
            host.Set(refract, "Ni", 2.5);
            host.Set(refract, "Nr", 1.0);
            host.Doc.NewSolution();
            var reflected = (Vector3d)Host.Branches(refract, "Vectors")[0][1];
            Assert.Equal(2.5, reflected.X, 6);
            Assert.Equal(5, reflected.Z, 6);
        }
    }
}
