/*
 * Traces straight rays, one per pair of source and target points, through a set of surfaces as a
 * Grasshopper component, bending them at accepted hits by Snell's law. Each ray gets its own
 * data-tree branch, and parallel trees hold its path points, segment vectors, hit normals, surface
 * indices and refraction angles. SolveInstance casts every segment of a branch against every
 * surface and inserts each accepted hit and its refracted direction right after that segment. In
 * solid mode a per-branch toggle swaps the two indices for entering and leaving, and past the
 * critical angle the ray is reflected instead. Each branch's points plus the tip of its last
 * vector then form a polyline, and all six trees go to the outputs in registration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using SonicRefract.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace SonicRefract
{
    /// <summary>
    /// Calculates the refraction of rays passing through surfaces.
    /// </summary>
    public class MosquitoRefract : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the MosquitoRefract class.
        /// </summary>
        public MosquitoRefract()
            : base("Refraction", "Refract", "A plugin that calculates refaction of rays through a material by Melbelix", "Mosquito", "Vector")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.Register_PointParam("Point3D", "SourcePts", "Start Points For Vectors", GH_ParamAccess.list);
            pManager.Register_PointParam("Point3D", "TargetPts", "End Points For Vectors", GH_ParamAccess.list);
            pManager.Register_SurfaceParam("Surface", "Surfaces", "Surface For Refractions", GH_ParamAccess.list);
            pManager.Register_DoubleParam("Double", "Ni", "Refractive Index (First Medium)");
            pManager.Register_DoubleParam("Double", "Nr", "Refractive Index (Second Medium)");
            pManager.Register_BooleanParam("Boolean", "Solid", "Are you Calculating a Solid? (thick medium)");
            // Only the Solid flag is optional; when it is left unconnected, Solid keeps its
            // default of false, which gives single-interface refraction.
            pManager[5].Optional = true;

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_PointParam("Point3d", "Points", "Ray Path Points");
            pManager.Register_VectorParam("Vector3d", "Vectors", "Ray Vectors");
            pManager.Register_VectorParam("Vector3d", "Normals", "Ray CSX Normals");
            pManager.Register_IntegerParam("Integer", "SrfInd", "Index of each surface for the above lists");
            pManager.Register_CurveParam("Curve", "Curves", "Polylines from relection vectors");
            pManager.Register_DoubleParam("Double", "Ang", "Refraction Angles");
            // Only the point output is hidden from the preview; vectors, normals and curves still
            // display.
            pManager.HideParameter(0);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> SourcePts = new List<Point3d>();
            List<Point3d> TargetPts = new List<Point3d>();
            List<Surface> Srfs = new List<Surface>();

            // With max at 2, the outer loop below runs exactly once (c = 1).
            int max = 2;

            double NRef1 = 0;
            double NRef2 = 0;
            bool Solid = false;

            // A missing source list, target list, surface list or either index ends the solve with
            // no outputs; the Solid read below ignores its result for the same reason it is
            // optional.
            if (!DA.GetDataList<Point3d>(0, SourcePts)) return;
            if (!DA.GetDataList<Point3d>(1, TargetPts)) return;
            if (!DA.GetDataList<Surface>(2, Srfs)) return;
            if (!DA.GetData<double>(3, ref NRef1)) return;
            if (!DA.GetData<double>(4, ref NRef2)) return;

            DA.GetData<bool>(5, ref Solid);


            DataTree<Vector3d> Vecs = new DataTree<Vector3d>();
            DataTree<Point3d> Pts = new DataTree<Point3d>();

            DataTree<Vector3d> Normals = new DataTree<Vector3d>();
            DataTree<Polyline> VecCrvs = new DataTree<Polyline>();

            DataTree<int> surfInds = new DataTree<int>();

            DataTree<double> Angles = new DataTree<double>();


            List<Vector3d> Vectors = new List<Vector3d>();
            List<Point3d> Points = new List<Point3d>();

            List<Vector3d> Normal = new List<Vector3d>();

            // Sources and targets are paired by position, and the loop count comes from the source
            // list, so target i sets the direction of ray i.
            for (int i = 0; i < SourcePts.Count; i++)
            {
                Point3d sourcePt = SourcePts[i];
                Point3d targetPt = TargetPts[i];


                Vector3d Vec = new Vector3d((targetPt.X - sourcePt.X), (targetPt.Y - sourcePt.Y), (targetPt.Z - sourcePt.Z));


                Vectors.Add(Vec);
                Points.Add(sourcePt);
                // The start point has no surface, so it gets a zero normal here and a surface
                // index of -1 below, keeping the normal and index trees in step with the point
                // tree.
                Normal.Add(new Vector3d(0, 0, 0));
            }

            for (int i = 0; i < Vectors.Count; i++)
            {
                // Branch {i} holds everything for ray i, which is what the outputs and the
                // polylines are grouped by.
                Vecs.Add(Vectors[i], new GH_Path(i));
                Pts.Add(Points[i], new GH_Path(i));

                Normals.Add(Normal[i], new GH_Path(i));
                surfInds.Add(-1, new GH_Path(i));
            }


            for (int c = 1; c < max; c++)
            {
                for (int r = 0; r < Vecs.BranchCount; r++)
                {
                    // index is the inside/outside toggle for solid mode and restarts at 0
                    // (outside) for every ray.
                    int index = 0;
                    // Branch(r).Count is read again on each pass, so segments inserted while
                    // tracing this branch are traced in turn within the same pass.
                    for (int s = 0; s < Vecs.Branch(r).Count; s++)
                    {
                        for (int srfInd = 0; srfInd < Srfs.Count; srfInd++)
                        {
                            Vector3d Vec = Vecs[new GH_Path(r), s];
                            Vec.Unitize();
                            // The test line is the segment direction stretched to 1,000,000 units,
                            // so it reaches surfaces beyond the stored vector's own length.
                            Vec = Vec * 1000000;

                            Vector3d vOffset = Vecs[new GH_Path(r), s];
                            vOffset.Unitize();
                            // The test line starts 0.01 units along the ray so that a segment
                            // starting on a surface does not intersect that same surface at its
                            // own start.
                            vOffset = vOffset / 100;


                            Line LineTester = new Line(Pts[new GH_Path(r), s] + vOffset, Vec);
                            Curve CrvTester = LineTester.ToNurbsCurve();

                            Surface Srf = Srfs[srfInd];

                            // Intersection and overlap tolerances are both 0.0001, and only the
                            // first event found is used below.
                            Rhino.Geometry.Intersect.CurveIntersections InterCurv = Rhino.Geometry.Intersect.Intersection.CurveSurface(CrvTester, Srf, 0.0001, 0.0001);


                            //Surface Tests


                            if (InterCurv != null && InterCurv.Count != 0)
                            {
                                double u = 0.0;
                                double v = 0.0;


                                Srf.ClosestPoint(InterCurv[0].PointA, out u, out v);

                                // Rounding u and v to 4 decimals snaps repeated hits near the same
                                // spot to one identical surface point, which the exact Equals test
                                // below relies on.
                                u = Math.Round(u, 4);
                                v = Math.Round(v, 4);



                                Point3d SrfPt = Srf.PointAt(u, v);

                                // A hit whose snapped point is already anywhere in this ray's path
                                // is ignored, so the same spot is not added twice.
                                bool ptTest = false;
                                for (int p = 0; p < Pts.Branch(r).Count; p++)
                                {
                                    Point3d pt = Pts[new GH_Path(r), p];
                                    if (pt.Equals(SrfPt))
                                    {
                                        ptTest = true;
                                    }
                                }

                                if (ptTest == false)
                                {
                                    // This measures from the segment's unoffset start point to the
                                    // actual intersection, not to the snapped SrfPt.
                                    Vector3d VecTester = new Vector3d((InterCurv[0].PointA.X - Pts[new GH_Path(r), s].X), (InterCurv[0].PointA.Y - Pts[new GH_Path(r), s].Y), (InterCurv[0].PointA.Z - Pts[new GH_Path(r), s].Z));

                                    Vector3d oldVectorTest = Vecs[new GH_Path(r), s];

                                    Line vecTestLn = new Line(new Point3d(0, 0, 0), VecTester);
                                    Line vecTestLnOld = new Line(new Point3d(0, 0, 0), oldVectorTest);

                                    // Line lengths here equal the vector magnitudes; a hit is
                                    // accepted if it is closer than the current segment's end or
                                    // if this is the branch's last, open-ended segment.
                                    double vecLength = vecTestLn.Length;
                                    double vecLengthOld = vecTestLnOld.Length;

                                    //Checks if it is the closest amount or if it is on the last branch
                                    if (vecLength < vecLengthOld || Vecs.Branch(r).Count - 1 == s)
                                    {

                                        // Insert at s replaces the old vector with the one
                                        // shortened to the hit; the refracted one then goes in at
                                        // s + 1, beside the hit point in Pts.
                                        Vecs.Insert(VecTester, new GH_Path(r),s);
                                        // newVec is the segment from the current point to the hit,
                                        // and it becomes the incident direction for the
                                        // refraction.
                                        Vector3d newVec = Vecs[new GH_Path(r), s];

                                        Vector3d surfNormal = Srf.NormalAt(u, v);

                                        Point3d normalSrf = InterCurv[0].PointA + surfNormal;

                                        Point3d ptB = InterCurv[0].PointA;

                                        Point3d initialIndVec = InterCurv[0].PointA + newVec;



                                        // The plane passes through the hit, the hit plus the
                                        // normal and the hit plus the incident vector, so its
                                        // normal is perpendicular to both and serves as the
                                        // rotation axis.
                                        Plane perpendicularP = new Plane(ptB, normalSrf, initialIndVec);

                                        double finalAngle = 5;
                                        // diff1 lies between 0 and pi; since sin(pi - a) equals
                                        // sin(a), the Snell calculation gives the same angle
                                        // whichever side the normal faces.
                                        double diff1 = Vector3d.VectorAngle(newVec, surfNormal);


                                        if (Solid == true)
                                        {
                                            if (index == 0)
                                            {
                                                // Entering the solid uses n1 to n2; for example Ni =
                                                // 1, Nr = 1.5 and diff1 = 30° give asin(0.5 / 1.5),
                                                // about 19.47°.
                                                finalAngle = Math.Asin(NRef1 * Math.Sin(diff1) / NRef2);
                                                index = 1;
                                            }

                                            else if (index == 1)
                                            {
                                                // The next accepted hit in the branch is treated as
                                                // leaving the solid, so the indices swap and the
                                                // toggle returns to outside.
                                                finalAngle = Math.Asin(NRef2 * Math.Sin(diff1) / NRef1);
                                                index = 0;
                                            }
                                        }
                                        else
                                        {
                                            // Without Solid every hit is treated as going from the
                                            // first medium into the second.
                                            finalAngle = Math.Asin(NRef1 * Math.Sin(diff1) / NRef2);
                                        }
                                        // Past the critical angle there is no arcsine: the ray is
                                        // reflected and stays in the medium it came through.
                                        if (double.IsNaN(finalAngle))
                                        {
                                            // For example n = 1.5 into 1 at 60° gives 1.5 × 0.866
                                            // = 1.3, which is more than 1, so asin yields NaN; the
                                            // angle becomes 180° - 60° = 120°.
                                            finalAngle = Math.PI - Math.Asin(Math.Sin(diff1));
                                            // Undoing the toggle keeps the next hit in solid mode
                                            // computed for the medium the ray is still in.
                                            index = 1 - index;
                                        }


                                        //Correct The Angle Vector To The Correct Heading
                                        // Picks the normal side facing the ray direction (smaller
                                        // angle to the ray); when the reversed side is chosen the
                                        // plane is flipped so the rotation still turns the same
                                        // way.
                                        surfNormal.Reverse();
                                        double diff2 = Vector3d.VectorAngle(newVec, surfNormal);

                                        if (diff1 < diff2)
                                        {
                                            surfNormal.Reverse();

                                        }
                                        else
                                        {
                                            perpendicularP.Flip();
                                        }


                                        // Scaling to newVec's length makes the refracted segment
                                        // as long as the incident one ended up.
                                        surfNormal = surfNormal * newVec.Length; //Resizes Vector To Be Equal For Rotation
                                        // The normal turns by finalAngle, in radians, about the
                                        // plane normal, which may have been flipped above.
                                        surfNormal.Rotate(finalAngle, perpendicularP.Normal); //Rotates Along Diff Axis To Direction By Angle

                                        //Adds Data
                                        Angles.Insert(finalAngle, new GH_Path(r), (s + 1));
                                        // The angle, refracted vector, snapped hit point, normal
                                        // and surface index all go in at s + 1, so the same
                                        // position in each tree describes the same hit.
                                        Vecs.Insert(surfNormal, new GH_Path(r), (s + 1));
                                        Pts.Insert(SrfPt, new GH_Path(r), (s + 1));


                                        // The stored normal is the raw surface normal at (u, v),
                                        // not the side-corrected copy used for the rotation.
                                        Normals.Insert(Srf.NormalAt(u, v), new GH_Path(r), (s + 1));

                                        surfInds.Insert(srfInd, new GH_Path(r), (s + 1));

                                    }

                                }

                            }

                        }
                    }

                }

            }

            DataTree<Point3d> polyPtTree = new DataTree<Point3d>();


            // Each polyline copies the branch's points in order and then adds the tip of the last
            // vector, so the final open segment is drawn too.
            for (int br = 0; br < Pts.BranchCount; br++)
            {
                for (int i = 0; i < Pts.Branch(br).Count; i++)
                {
                    polyPtTree.Add(Pts[new GH_Path(br), i], new GH_Path(br));
                }
                Point3d addTest = Pts[new GH_Path(br), Pts.Branch(br).Count - 1] + Vecs[new GH_Path(br), Vecs.Branch(br).Count - 1];
                polyPtTree.Add(addTest, new GH_Path(br));

                Polyline Poly = new Polyline(polyPtTree.Branch(br));
                VecCrvs.Add(Poly);
            }




            // Output indices 0 to 5 match the order in which the outputs were registered.
            DA.SetDataTree(0, Pts);
            DA.SetDataTree(1, Vecs);

            DA.SetDataTree(2, Normals);
            DA.SetDataTree(3, surfInds);

            DA.SetDataTree(4, VecCrvs);
            DA.SetDataTree(5, Angles);

        }




        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The icon bitmap comes from the project's embedded resources.
                return SonicRefract.Properties.Resources.refracticon;

            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            // The identifier is fixed so that saved definitions can find this component again.
            get { return new Guid("9FD0FBD6-AD61-4b72-9542-A219551298DE"); }
        }
    }
}
