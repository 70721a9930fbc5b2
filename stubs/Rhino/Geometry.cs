// Stand-in for RhinoCommon, the Rhino host's geometry library, which these machines lack: points, vectors,
// lines, planes and the one flat rectangular surface kind that example/ makes. It is not the real library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public double X, Y, Z;

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }

        public bool Equals(Point3d other) { return X == other.X && Y == other.Y && Z == other.Z; }
        public override bool Equals(object obj) { return obj is Point3d && Equals((Point3d)obj); }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 31 ^ Z.GetHashCode() * 97; }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z); }
    }

    public struct Vector3d
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }

        public static Vector3d operator *(Vector3d v, double f) { return new Vector3d(v.X * f, v.Y * f, v.Z * f); }
        public static Vector3d operator /(Vector3d v, double f) { return new Vector3d(v.X / f, v.Y / f, v.Z / f); }
        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static double operator *(Vector3d a, Vector3d b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public bool Unitize()
        {
            double length = Length;
            if (length == 0) return false;
            this = this / length;
            return true;
        }

        public bool Reverse()
        {
            this = this * -1;
            return true;
        }

        /// <summary>Turns the vector by angle radians about axis, by the right-hand rule (Rodrigues).</summary>
        public bool Rotate(double angle, Vector3d axis)
        {
            if (!axis.Unitize()) return false;
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            this = this * cos + CrossProduct(axis, this) * sin + axis * ((axis * this) * (1 - cos));
            return true;
        }

        /// <summary>The angle between two vectors in radians, 0 to pi.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            double cos = a * b / (a.Length * b.Length);
            return Math.Acos(Math.Max(-1, Math.Min(1, cos)));
        }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z); }
    }

    public struct Line
    {
        public Point3d From, To;

        public Line(Point3d from, Vector3d span) { From = from; To = from + span; }

        public double Length { get { return (To - From).Length; } }

        public Curve ToNurbsCurve() { return new Curve(this); }
    }

    /// <summary>A straight curve, the only kind the plug-in makes.</summary>
    public class Curve
    {
        public readonly Line Line;

        public Curve(Line line) { Line = line; }
    }

    public class Polyline : List<Point3d>
    {
        public Polyline(IEnumerable<Point3d> points) : base(points) { }

        public override string ToString() { return "Polyline " + string.Join(" ", this); }
    }

    public struct Plane
    {
        public Point3d Origin;
        public Vector3d XAxis, YAxis;

        /// <summary>X toward xPoint, Y toward yPoint made square to X.</summary>
        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint)
        {
            Origin = origin;
            XAxis = xPoint - origin;
            XAxis.Unitize();
            var y = yPoint - origin;
            YAxis = y + XAxis * -(XAxis * y);
            YAxis.Unitize();
        }

        public Vector3d Normal { get { return Vector3d.CrossProduct(XAxis, YAxis); } }

        /// <summary>Swaps X and Y, which reverses the normal.</summary>
        public bool Flip()
        {
            var x = XAxis;
            XAxis = YAxis;
            YAxis = x;
            return true;
        }
    }

    /// <summary>A flat rectangle over a plane; u runs along the plane's X from 0 to Width, v along Y from 0 to Height.</summary>
    public class Surface
    {
        public readonly Plane Plane;
        public readonly double Width, Height;

        /// <summary>The rectangle from a corner, the end of its first edge and the end of its second.</summary>
        public Surface(Point3d corner, Point3d xEnd, Point3d yEnd)
        {
            Plane = new Plane(corner, xEnd, yEnd);
            Width = (xEnd - corner).Length;
            Height = (yEnd - corner) * Plane.YAxis;
        }

        public Point3d PointAt(double u, double v) { return Plane.Origin + Plane.XAxis * u + Plane.YAxis * v; }

        public Vector3d NormalAt(double u, double v) { return Plane.Normal; }

        public bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            var d = testPoint - Plane.Origin;
            u = Math.Max(0, Math.Min(Width, d * Plane.XAxis));
            v = Math.Max(0, Math.Min(Height, d * Plane.YAxis));
            return true;
        }
    }

    public class Brep
    {
        public readonly List<Surface> Faces = new List<Surface>();

        public static Brep CreateFromSurface(Surface surface)
        {
            var brep = new Brep();
            brep.Faces.Add(surface);
            return brep;
        }
    }

    public class Mesh
    {
        public readonly List<Point3d> Vertices = new List<Point3d>();
        /// <summary>Each face as four vertex indices.</summary>
        public readonly List<int[]> Faces = new List<int[]>();

        /// <summary>One mesh for each face of the Brep, each a single quad.</summary>
        public static Mesh[] CreateFromBrep(Brep brep)
        {
            return brep.Faces.Select(s =>
            {
                var mesh = new Mesh();
                mesh.Vertices.AddRange(new[] { s.PointAt(0, 0), s.PointAt(s.Width, 0), s.PointAt(s.Width, s.Height), s.PointAt(0, s.Height) });
                mesh.Faces.Add(new[] { 0, 1, 2, 3 });
                return mesh;
            }).ToArray();
        }
    }
}

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        public Point3d PointA;
    }

    public class CurveIntersections : List<IntersectionEvent> { }

    public static class Intersection
    {
        /// <summary>Where a straight curve meets a flat rectangle: at most one point, none when it runs parallel or isn't a number.</summary>
        public static CurveIntersections CurveSurface(Curve curve, Surface surface, double tolerance, double overlapTolerance)
        {
            var result = new CurveIntersections();
            var span = curve.Line.To - curve.Line.From;
            var normal = surface.Plane.Normal;
            double along = span * normal;
            if (!(Math.Abs(along) >= 1e-12)) return result;
            double t = (surface.Plane.Origin - curve.Line.From) * normal / along;
            if (t * span.Length < -tolerance || (t - 1) * span.Length > tolerance) return result;
            var point = curve.Line.From + span * t;
            var d = point - surface.Plane.Origin;
            double u = d * surface.Plane.XAxis, v = d * surface.Plane.YAxis;
            if (u < -tolerance || v < -tolerance || u > surface.Width + tolerance || v > surface.Height + tolerance) return result;
            result.Add(new IntersectionEvent { PointA = point });
            return result;
        }
    }
}
