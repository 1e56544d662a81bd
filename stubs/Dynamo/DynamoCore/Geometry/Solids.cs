// Stand-in of the host's geometry library (Autodesk.DesignScript.Geometry): surfaces, solids and meshes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.DesignScript.Geometry
{
    /// <summary>
    /// Imitates the host library's surfaces, solids and meshes as records of their defining values.
    /// NURBS surfaces keep control points, weights and knots, and evaluate points only to estimate
    /// their area. Joined surfaces and unions hold their parts, and Transform rebuilds a shape from
    /// its transformed values. Topology here has no members, while the host's Topology carries
    /// vertices, edges and faces.
    /// </summary>
    [Serializable]
    public abstract class Topology : Geometry
    {
    }

    /// <summary>
    /// Here Vertex is a plain class that holds only its point and is made only inside these
    /// classes. In the host's library a vertex derives from Topology and also reports its adjacent
    /// edges and faces.
    /// </summary>
    public class Vertex
    {
        internal Vertex(Point point)
        {
            PointGeometry = point;
        }

        public Point PointGeometry { get; private set; }
    }

    [Serializable]
    public abstract class Surface : Topology
    {
        public abstract double Area { get; }

        /// <summary>
        /// The host's library converts any surface to a NURBS form. In this stub only NurbsSurface
        /// overrides this method, so every other surface throws.
        /// </summary>
        public virtual NurbsSurface ToNurbsSurface()
        {
            throw new NotSupportedException("The geometry stand-in has no single NURBS form of a " + GetType().Name + ".");
        }
    }

    /// <summary>
    /// Control points and weights are indexed [u][v].
    /// </summary>
    [Serializable]
    public class NurbsSurface : Surface
    {
        internal Point[][] controlPoints;
        internal double[][] weights;
        internal double[] uKnots, vKnots;
        internal int degreeU, degreeV;

        public int DegreeU { get { return degreeU; } }
        public int DegreeV { get { return degreeV; } }
        public int NumControlPointsU { get { return controlPoints.Length; } }
        public int NumControlPointsV { get { return controlPoints[0].Length; } }
        public bool IsRational { get { return weights.SelectMany(w => w).Any(w => Math.Abs(w - weights[0][0]) > ProtoCore.Utils.MathUtils.Tolerance); } }

        public static NurbsSurface ByControlPointsWeightsKnots(Point[][] controlVertices, double[][] weights, double[] knotsU, double[] knotsV, int uDegree, int vDegree)
        {
            if (knotsU.Length != controlVertices.Length + uDegree + 1 || knotsV.Length != controlVertices[0].Length + vDegree + 1)
                throw new ArgumentException("A NURBS surface needs control points + degree + 1 knots in each direction.");
            return new NurbsSurface
            {
                controlPoints = controlVertices.Select(row => (Point[])row.Clone()).ToArray(),
                weights = weights.Select(row => (double[])row.Clone()).ToArray(),
                uKnots = (double[])knotsU.Clone(),
                vKnots = (double[])knotsV.Clone(),
                degreeU = uDegree,
                degreeV = vDegree,
            };
        }

        public double[] UKnots()
        {
            return (double[])uKnots.Clone();
        }

        public double[] VKnots()
        {
            return (double[])vKnots.Clone();
        }

        public double[][] Weights()
        {
            return weights.Select(row => (double[])row.Clone()).ToArray();
        }

        public Point[][] ControlPoints()
        {
            return controlPoints.Select(row => (Point[])row.Clone()).ToArray();
        }

        public override NurbsSurface ToNurbsSurface()
        {
            return this;
        }

        /// <summary>
        /// Summed over a 32 by 32 grid of triangles on the surface.
        /// </summary>
        public override double Area
        {
            get
            {
                const int n = 32;
                var grid = Enumerable.Range(0, n + 1).Select(i => Enumerable.Range(0, n + 1).Select(j => PointAt(
                    uKnots[0] + (uKnots[uKnots.Length - 1] - uKnots[0]) * i / n, vKnots[0] + (vKnots[vKnots.Length - 1] - vKnots[0]) * j / n)).ToArray()).ToArray();
                double area = 0;
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < n; j++)
                        area += 0.5 * ((grid[i + 1][j] - grid[i][j]).Cross(grid[i][j + 1] - grid[i][j]).Length + (grid[i + 1][j] - grid[i + 1][j + 1]).Cross(grid[i][j + 1] - grid[i + 1][j + 1]).Length);
                return area;
            }
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return ByControlPointsWeightsKnots(controlPoints.Select(row => row.Select(p => (Point)p.Transform(cs)).ToArray()).ToArray(), weights, uKnots, vKnots, degreeU, degreeV);
        }

        private Xyz PointAt(double u, double v)
        {
            var sum = new Xyz();
            double weight = 0;
            for (int i = 0; i < controlPoints.Length; i++)
                for (int j = 0; j < controlPoints[i].Length; j++)
                {
                    var b = Basis(uKnots, i, degreeU, u) * Basis(vKnots, j, degreeV, v) * weights[i][j];
                    sum = sum + b * controlPoints[i][j].P;
                    weight += b;
                }
            return (1 / weight) * sum;
        }

        /// <summary>
        /// The B-spline basis function N(i, p) at t (Cox-de Boor); the last knot belongs to the
        /// last non-empty span.
        /// </summary>
        private static double Basis(double[] k, int i, int p, double t)
        {
            if (p == 0)
                return (k[i] <= t && t < k[i + 1]) || (t == k[k.Length - 1] && k[i] < t && t <= k[i + 1]) ? 1 : 0;
            double left = k[i + p] > k[i] ? (t - k[i]) / (k[i + p] - k[i]) * Basis(k, i, p - 1, t) : 0;
            double right = k[i + p + 1] > k[i + 1] ? (k[i + p + 1] - t) / (k[i + p + 1] - k[i + 1]) * Basis(k, i + 1, p - 1, t) : 0;
            return left + right;
        }
    }

    /// <summary>
    /// Keeps its surfaces as given; they are not checked to meet edge to edge.
    /// </summary>
    [Serializable]
    public class PolySurface : Surface
    {
        internal Surface[] surfaces;

        public override double Area { get { return surfaces.Sum(s => s.Area); } }

        public static PolySurface ByJoinedSurfaces(IEnumerable<Surface> surfaces)
        {
            return new PolySurface { surfaces = surfaces.ToArray() };
        }

        public Surface[] Surfaces()
        {
            return (Surface[])surfaces.Clone();
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return ByJoinedSurfaces(surfaces.Select(s => (Surface)s.Transform(cs)));
        }
    }

    /// <summary>
    /// A union keeps its solids as its parts; overlapping volumes are not merged.
    /// </summary>
    [Serializable]
    public class Solid : Topology
    {
        internal Solid[] parts;

        public static Solid ByUnion(IEnumerable<Solid> solids)
        {
            return new Solid { parts = solids.ToArray() };
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return ByUnion(parts.Select(s => (Solid)s.Transform(cs)));
        }
    }

    /// <summary>
    /// Kept as a coordinate system at its centre with unit axes, and its sizes along them.
    /// </summary>
    [Serializable]
    public class Cuboid : Solid
    {
        internal CoordinateSystem frame;
        internal double width, length, height;

        public double Width { get { return width; } }
        public double Length { get { return length; } }
        public double Height { get { return height; } }
        public CoordinateSystem ContextCoordinateSystem { get { return frame; } }

        /// <summary>
        /// The eight corners.
        /// </summary>
        public Vertex[] Vertices
        {
            get
            {
                return (from x in new[] { -0.5, 0.5 } from y in new[] { -0.5, 0.5 } from z in new[] { -0.5, 0.5 }
                        select new Vertex(new Point(frame.Apply(new Xyz(x * width, y * length, z * height))))).ToArray();
            }
        }

        /// <summary>
        /// Centred on the coordinate system's origin: width along X, length along Y, height along Z.
        /// </summary>
        public static Cuboid ByLengths(CoordinateSystem coordinateSystem, double width, double length, double height)
        {
            var x = coordinateSystem.XAxis.V;
            var z = x.Cross(coordinateSystem.YDirection).Unit();
            return new Cuboid
            {
                frame = CoordinateSystem.ByColumns(coordinateSystem.Origin, x.Unit(), z.Cross(x).Unit(), z),
                width = width * x.Length,
                length = length * coordinateSystem.YDirection.Length,
                height = height * coordinateSystem.ZAxis.V.Length,
            };
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return ByLengths(cs.PostMultiplyBy(frame), width, length, height);
        }
    }

    [Serializable]
    public class Sphere : Solid
    {
        internal Xyz center;
        internal double radius;

        public Point CenterPoint { get { return new Point(center); } }
        public double Radius { get { return radius; } }

        public static Sphere ByCenterPointRadius(Point centerPoint, double radius)
        {
            return new Sphere { center = centerPoint.P, radius = radius };
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return new Sphere { center = cs.Apply(center), radius = radius * cs.ApplyToVector(new Xyz(1, 0, 0)).Length };
        }
    }

    /// <summary>
    /// Only tested for by type; the stand-in makes none.
    /// </summary>
    [Serializable]
    public class Cone : Solid
    {
    }

    /// <summary>
    /// Only tested for by type; the stand-in makes none.
    /// </summary>
    [Serializable]
    public class Cylinder : Solid
    {
    }

    /// <summary>
    /// Like the host's, a mesh is an entity but not a geometry.
    /// </summary>
    [Serializable]
    public class Mesh : DesignScriptEntity
    {
        internal Point[] vertices;
        internal IndexGroup[] faces;

        public Point[] VertexPositions { get { return (Point[])vertices.Clone(); } }
        public IndexGroup[] FaceIndices { get { return (IndexGroup[])faces.Clone(); } }

        public static Mesh ByPointsFaceIndices(IEnumerable<Point> vertexPositions, IEnumerable<IndexGroup> indices)
        {
            return new Mesh { vertices = vertexPositions.ToArray(), faces = indices.ToArray() };
        }
    }

    /// <summary>
    /// The vertex indices of a triangle (Count 3, D unused) or a quad (Count 4).
    /// </summary>
    [Serializable]
    public class IndexGroup : DesignScriptEntity
    {
        internal uint a, b, c, d, count;

        public uint A { get { return a; } }
        public uint B { get { return b; } }
        public uint C { get { return c; } }
        public uint D { get { return d; } }
        public uint Count { get { return count; } }

        public static IndexGroup ByIndices(uint a, uint b, uint c)
        {
            return new IndexGroup { a = a, b = b, c = c, count = 3 };
        }

        public static IndexGroup ByIndices(uint a, uint b, uint c, uint d)
        {
            return new IndexGroup { a = a, b = b, c = c, d = d, count = 4 };
        }
    }
}
