// Stand-in for the Autodesk host API (Autodesk.AutoCAD.Geometry): only the members this project calls.
using System.Collections;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public double[] ToArray() => [X, Y];
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new(0, 0, 0);
        public Vector3d GetVectorTo(Point3d p) => new(p.X - X, p.Y - Y, p.Z - Z);
        public Point3d TransformBy(Matrix3d m) => m.Apply(this);
        public static Point3d operator +(Point3d p, Vector3d v) => new(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Vector3d XAxis => new(1, 0, 0);
        public static Vector3d ZAxis => new(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public static Vector3d operator *(Vector3d v, double s) => new(v.X * s, v.Y * s, v.Z * s);

        internal double Dot(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        internal Vector3d Cross(Vector3d v) => new(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        internal Vector3d Unit() => this * (1 / Length);

        // Angle of the vector in the plane, from the plane's X axis (arbitrary-axis rule), in [0, 2π).
        public double AngleOnPlane(Plane plane)
        {
            var n = plane.Normal.Unit();
            var xAxis = (Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? new Vector3d(0, 1, 0) : ZAxis).Cross(n).Unit();
            var angle = Math.Atan2(Dot(n.Cross(xAxis)), Dot(xAxis));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }
    }

    public class Plane
    {
        public Plane(Point3d origin, Vector3d normal) { Origin = origin; Normal = normal; }
        internal Point3d Origin { get; }
        internal Vector3d Normal { get; }
    }

    // Affine 4x4 matrix; the last row is always (0, 0, 0, 1), so only the upper 3x4 part is kept.
    public struct Matrix3d : IEquatable<Matrix3d>
    {
        private readonly double a00, a01, a02, a03, a10, a11, a12, a13, a20, a21, a22, a23;

        private Matrix3d(double a00, double a01, double a02, double a03, double a10, double a11, double a12, double a13,
            double a20, double a21, double a22, double a23)
        {
            this.a00 = a00; this.a01 = a01; this.a02 = a02; this.a03 = a03;
            this.a10 = a10; this.a11 = a11; this.a12 = a12; this.a13 = a13;
            this.a20 = a20; this.a21 = a21; this.a22 = a22; this.a23 = a23;
        }

        public static Matrix3d Identity => new(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0);

        public static Matrix3d Displacement(Vector3d v) => new(1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z);

        public static Matrix3d Scaling(double s, Point3d c) =>
            new(s, 0, 0, c.X * (1 - s), 0, s, 0, c.Y * (1 - s), 0, 0, s, c.Z * (1 - s));

        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            var u = axis.Unit();
            double cos = Math.Cos(angle), sin = Math.Sin(angle), t = 1 - cos;
            var r = new Matrix3d(
                t * u.X * u.X + cos, t * u.X * u.Y - sin * u.Z, t * u.X * u.Z + sin * u.Y, 0,
                t * u.X * u.Y + sin * u.Z, t * u.Y * u.Y + cos, t * u.Y * u.Z - sin * u.X, 0,
                t * u.X * u.Z - sin * u.Y, t * u.Y * u.Z + sin * u.X, t * u.Z * u.Z + cos, 0);
            return Displacement(Point3d.Origin.GetVectorTo(center)) * r * Displacement(center.GetVectorTo(Point3d.Origin));
        }

        public Matrix3d Inverse()
        {
            double c00 = a11 * a22 - a12 * a21, c01 = a02 * a21 - a01 * a22, c02 = a01 * a12 - a02 * a11;
            double c10 = a12 * a20 - a10 * a22, c11 = a00 * a22 - a02 * a20, c12 = a02 * a10 - a00 * a12;
            double c20 = a10 * a21 - a11 * a20, c21 = a01 * a20 - a00 * a21, c22 = a00 * a11 - a01 * a10;
            double d = 1 / (a00 * c00 + a01 * c10 + a02 * c20);
            c00 *= d; c01 *= d; c02 *= d; c10 *= d; c11 *= d; c12 *= d; c20 *= d; c21 *= d; c22 *= d;
            return new(c00, c01, c02, -(c00 * a03 + c01 * a13 + c02 * a23),
                c10, c11, c12, -(c10 * a03 + c11 * a13 + c12 * a23),
                c20, c21, c22, -(c20 * a03 + c21 * a13 + c22 * a23));
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b) => new(
            a.a00 * b.a00 + a.a01 * b.a10 + a.a02 * b.a20, a.a00 * b.a01 + a.a01 * b.a11 + a.a02 * b.a21,
            a.a00 * b.a02 + a.a01 * b.a12 + a.a02 * b.a22, a.a00 * b.a03 + a.a01 * b.a13 + a.a02 * b.a23 + a.a03,
            a.a10 * b.a00 + a.a11 * b.a10 + a.a12 * b.a20, a.a10 * b.a01 + a.a11 * b.a11 + a.a12 * b.a21,
            a.a10 * b.a02 + a.a11 * b.a12 + a.a12 * b.a22, a.a10 * b.a03 + a.a11 * b.a13 + a.a12 * b.a23 + a.a13,
            a.a20 * b.a00 + a.a21 * b.a10 + a.a22 * b.a20, a.a20 * b.a01 + a.a21 * b.a11 + a.a22 * b.a21,
            a.a20 * b.a02 + a.a21 * b.a12 + a.a22 * b.a22, a.a20 * b.a03 + a.a21 * b.a13 + a.a22 * b.a23 + a.a23);

        public static bool operator ==(Matrix3d a, Matrix3d b) => a.Equals(b);
        public static bool operator !=(Matrix3d a, Matrix3d b) => !a.Equals(b);
        public bool Equals(Matrix3d m) =>
            a00 == m.a00 && a01 == m.a01 && a02 == m.a02 && a03 == m.a03 && a10 == m.a10 && a11 == m.a11 &&
            a12 == m.a12 && a13 == m.a13 && a20 == m.a20 && a21 == m.a21 && a22 == m.a22 && a23 == m.a23;
        public override bool Equals(object obj) => obj is Matrix3d m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(a00, a11, a22, a03, a13, a23);

        internal Point3d Apply(Point3d p) => new(
            a00 * p.X + a01 * p.Y + a02 * p.Z + a03,
            a10 * p.X + a11 * p.Y + a12 * p.Z + a13,
            a20 * p.X + a21 * p.Y + a22 * p.Z + a23);
    }

    public class Point3dCollection : IEnumerable<Point3d>
    {
        private readonly List<Point3d> items = [];
        public int Count => items.Count;
        public void Add(Point3d p) => items.Add(p);
        public IEnumerator<Point3d> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Point2dCollection : IEnumerable<Point2d>
    {
        private readonly List<Point2d> items = [];
        public void Add(Point2d p) => items.Add(p);
        public IEnumerator<Point2d> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
