// Stand-in of the host's geometry library (Autodesk.DesignScript.Geometry): points, vectors, coordinate systems and planes.
using System;
using System.Linq;
using ProtoCore.Utils;

namespace Autodesk.DesignScript.Geometry
{
    [Serializable]
    public class Point : Geometry
    {
        internal Xyz P;

        internal Point(Xyz p)
        {
            P = p;
        }

        public double X { get { return P.X; } }
        public double Y { get { return P.Y; } }
        public double Z { get { return P.Z; } }

        public static Point ByCoordinates(double x, double y, double z)
        {
            return new Point(new Xyz(x, y, z));
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return new Point(cs.Apply(P));
        }
    }

    /// <summary>
    /// A direction; like the host's, it is an entity but not a geometry.
    /// </summary>
    [Serializable]
    public class Vector : DesignScriptEntity
    {
        internal Xyz V;

        internal Vector(Xyz v)
        {
            V = v;
        }

        public double X { get { return V.X; } }
        public double Y { get { return V.Y; } }
        public double Z { get { return V.Z; } }
        public double Length { get { return V.Length; } }

        public static Vector ByCoordinates(double x, double y, double z)
        {
            return new Vector(new Xyz(x, y, z));
        }

        public static Vector XAxis()
        {
            return ByCoordinates(1, 0, 0);
        }

        public static Vector ZAxis()
        {
            return ByCoordinates(0, 0, 1);
        }

        public Vector Cross(Vector other)
        {
            return new Vector(V.Cross(other.V));
        }

        public Vector Transform(CoordinateSystem cs)
        {
            return new Vector(cs.ApplyToVector(V));
        }
    }

    /// <summary>
    /// A 4x4 matrix, stored row by row with the translation in the last column (indexes 3, 7
    /// and 11), mapping local coordinates to world coordinates.
    /// </summary>
    [Serializable]
    public class CoordinateSystem : DesignScriptEntity
    {
        private double[] m;

        public Vector XAxis { get { return new Vector(Column(0)); } }
        public Vector ZAxis { get { return new Vector(Column(2)); } }
        internal Xyz YDirection { get { return Column(1); } }
        internal Xyz Origin { get { return Column(3); } }

        public static CoordinateSystem ByMatrix(double[] matrix)
        {
            return new CoordinateSystem { m = (double[])matrix.Clone() };
        }

        public static CoordinateSystem Identity()
        {
            return ByMatrix(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
        }

        public static CoordinateSystem ByOriginVectors(Point origin, Vector xAxis, Vector yAxis, Vector zAxis)
        {
            return ByColumns(origin.P, xAxis.V, yAxis.V, zAxis.V);
        }

        public static CoordinateSystem ByPlane(Plane plane)
        {
            return ByColumns(plane.origin, plane.xAxis, plane.yAxis, plane.normal);
        }

        internal static CoordinateSystem ByColumns(Xyz o, Xyz x, Xyz y, Xyz z)
        {
            return ByMatrix(new[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
        }

        /// <summary>
        /// This matrix times the other one: the other one's mapping is done first.
        /// </summary>
        public CoordinateSystem PostMultiplyBy(CoordinateSystem other)
        {
            var product = new double[16];
            for (int i = 0; i < 16; i++)
                product[i] = Enumerable.Range(0, 4).Sum(k => m[i / 4 * 4 + k] * other.m[k * 4 + i % 4]);
            return ByMatrix(product);
        }

        public bool IsEqualTo(CoordinateSystem other)
        {
            return Equals(other);
        }

        internal Xyz Apply(Xyz p)
        {
            return ApplyToVector(p) + Origin;
        }

        internal Xyz ApplyToVector(Xyz v)
        {
            return new Xyz(m[0] * v.X + m[1] * v.Y + m[2] * v.Z, m[4] * v.X + m[5] * v.Y + m[6] * v.Z, m[8] * v.X + m[9] * v.Y + m[10] * v.Z);
        }

        private Xyz Column(int i)
        {
            return new Xyz(m[i], m[4 + i], m[8 + i]);
        }
    }

    /// <summary>
    /// Kept as an origin and three unit axes; the normal is the third.
    /// </summary>
    [Serializable]
    public class Plane : Geometry
    {
        internal Xyz origin, xAxis, yAxis, normal;

        public Point Origin { get { return new Point(origin); } }
        public Vector Normal { get { return new Vector(normal); } }

        /// <summary>
        /// The X axis is the world Z axis crossed with the normal, or the world X axis when the
        /// normal is along Z.
        /// </summary>
        public static Plane ByOriginNormal(Point origin, Vector normal)
        {
            var n = normal.V.Unit();
            var x = Math.Abs(Math.Abs(n.Z) - 1) < MathUtils.Tolerance ? new Xyz(1, 0, 0) : new Xyz(0, 0, 1).Cross(n);
            return ByAxes(origin.P, x, n.Cross(x));
        }

        /// <summary>
        /// The normal is X cross Y; Y is made square to X.
        /// </summary>
        public static Plane ByOriginXAxisYAxis(Point origin, Vector xAxis, Vector yAxis)
        {
            return ByAxes(origin.P, xAxis.V, yAxis.V);
        }

        internal static Plane ByAxes(Xyz origin, Xyz x, Xyz y)
        {
            var n = x.Cross(y).Unit();
            return new Plane { origin = origin, xAxis = x.Unit(), yAxis = n.Cross(x).Unit(), normal = n };
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return ByAxes(cs.Apply(origin), cs.ApplyToVector(xAxis), cs.ApplyToVector(yAxis));
        }
    }
}
