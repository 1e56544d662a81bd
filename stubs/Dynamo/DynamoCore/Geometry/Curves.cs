// Stand-in of the host's geometry library (Autodesk.DesignScript.Geometry): curves.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.DesignScript.Geometry
{
    /// <summary>
    /// A member a curve kind does not compute throws NotSupportedException.
    /// </summary>
    [Serializable]
    public abstract class Curve : Geometry
    {
        /// <summary>
        /// Only Line and Arc override the end points, so StartPoint and EndPoint of a Circle,
        /// Ellipse, NurbsCurve or PolyCurve throw NotSupportedException here, unlike the host
        /// library, which returns them for any curve.
        /// </summary>
        public virtual Point StartPoint { get { throw NotComputed(); } }
        public virtual Point EndPoint { get { throw NotComputed(); } }
        /// <summary>
        /// Only Arc overrides Length, so a Line, Circle, Ellipse, NurbsCurve or PolyCurve throws
        /// NotSupportedException here, unlike the host library, which returns the length of any
        /// curve.
        /// </summary>
        public virtual double Length { get { throw NotComputed(); } }

        public virtual NurbsCurve ToNurbsCurve()
        {
            throw NotComputed();
        }

        /// <summary>
        /// Only Arc overrides this, so asking for a point along a Line, Circle, Ellipse, NurbsCurve
        /// or PolyCurve throws NotSupportedException here, unlike the host library, which measures
        /// along any curve.
        /// </summary>
        public virtual Point PointAtSegmentLength(double segmentLength)
        {
            throw NotComputed();
        }

        public Point PointAtDistance(double distance)
        {
            return PointAtSegmentLength(distance);
        }

        internal NotSupportedException NotComputed()
        {
            return new NotSupportedException("The geometry stand-in does not compute this for a " + GetType().Name + ".");
        }
    }

    [Serializable]
    public class Line : Curve
    {
        internal Xyz start, end;

        public override Point StartPoint { get { return new Point(start); } }
        public override Point EndPoint { get { return new Point(end); } }

        public static Line ByStartPointEndPoint(Point startPoint, Point endPoint)
        {
            return new Line { start = startPoint.P, end = endPoint.P };
        }

        public override NurbsCurve ToNurbsCurve()
        {
            return NurbsCurve.ByControlPoints(new[] { StartPoint, EndPoint }, 1);
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return new Line { start = cs.Apply(start), end = cs.Apply(end) };
        }
    }

    /// <summary>
    /// Kept as a centre, a radius, unit axes (X towards the start point) and a sweep angle
    /// turning from X towards Y.
    /// </summary>
    [Serializable]
    public class Arc : Curve
    {
        internal Xyz center, xAxis, yAxis;
        internal double radius, sweepAngle;

        public override Point StartPoint { get { return PointAtAngle(0); } }
        public override Point EndPoint { get { return PointAtAngle(sweepAngle); } }
        public override double Length { get { return radius * sweepAngle; } }

        /// <summary>
        /// The arc from the first point through the second to the third, on the circle through
        /// all three.
        /// </summary>
        public static Arc ByThreePoints(Point firstPoint, Point secondPoint, Point thirdPoint)
        {
            Xyz a = firstPoint.P, u = secondPoint.P - a, v = thirdPoint.P - a, n = u.Cross(v);
            if (n.Length < ProtoCore.Utils.MathUtils.Tolerance)
                throw new ArgumentException("The three points lie on one line.");
            var center = a + (1 / (2 * n.Dot(n))) * (u.Dot(u) * v.Cross(n) + v.Dot(v) * n.Cross(u));
            var x = (a - center).Unit();
            var y = n.Unit().Cross(x);
            var angle = Math.Atan2((thirdPoint.P - center).Dot(y), (thirdPoint.P - center).Dot(x));
            return new Arc { center = center, xAxis = x, yAxis = y, radius = (a - center).Length, sweepAngle = angle <= 0 ? angle + 2 * Math.PI : angle };
        }

        public override Point PointAtSegmentLength(double segmentLength)
        {
            return PointAtAngle(segmentLength / radius);
        }

        public override NurbsCurve ToNurbsCurve()
        {
            return NurbsCurve.Conic(center, radius * xAxis, radius * yAxis, sweepAngle);
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return ByThreePoints((Point)StartPoint.Transform(cs), (Point)PointAtAngle(sweepAngle / 2).Transform(cs), (Point)EndPoint.Transform(cs));
        }

        private Point PointAtAngle(double angle)
        {
            return new Point(center + radius * Math.Cos(angle) * xAxis + radius * Math.Sin(angle) * yAxis);
        }
    }

    [Serializable]
    public class Circle : Curve
    {
        internal Plane plane;
        internal double radius;

        public Point CenterPoint { get { return plane.Origin; } }
        public double Radius { get { return radius; } }
        public Vector Normal { get { return plane.Normal; } }

        public static Circle ByPlaneRadius(Plane plane, double radius)
        {
            return new Circle { plane = plane, radius = radius };
        }

        public override NurbsCurve ToNurbsCurve()
        {
            return NurbsCurve.Conic(plane.origin, radius * plane.xAxis, radius * plane.yAxis, 2 * Math.PI);
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return ByPlaneRadius((Plane)plane.Transform(cs), radius * cs.ApplyToVector(plane.xAxis).Length);
        }
    }

    [Serializable]
    public class Ellipse : Curve
    {
        internal Plane plane;
        internal double majorRadius, minorRadius;

        public Point CenterPoint { get { return plane.Origin; } }
        public Vector Normal { get { return plane.Normal; } }
        public Vector MajorAxis { get { return new Vector(majorRadius * plane.xAxis); } }
        public Vector MinorAxis { get { return new Vector(minorRadius * plane.yAxis); } }

        /// <summary>
        /// The major radius lies along the plane's X axis, the minor one along its Y axis.
        /// </summary>
        public static Ellipse ByPlaneRadii(Plane plane, double xRadius, double yRadius)
        {
            return new Ellipse { plane = plane, majorRadius = xRadius, minorRadius = yRadius };
        }

        public override NurbsCurve ToNurbsCurve()
        {
            return NurbsCurve.Conic(plane.origin, MajorAxis.V, MinorAxis.V, 2 * Math.PI);
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return ByPlaneRadii((Plane)plane.Transform(cs), majorRadius * cs.ApplyToVector(plane.xAxis).Length, minorRadius * cs.ApplyToVector(plane.yAxis).Length);
        }
    }

    /// <summary>
    /// Only tested for by type; the stand-in makes none.
    /// </summary>
    [Serializable]
    public abstract class EllipseArc : Curve
    {
    }

    /// <summary>
    /// Only tested for by type; the stand-in makes none.
    /// </summary>
    [Serializable]
    public abstract class Helix : Curve
    {
    }

    [Serializable]
    public class NurbsCurve : Curve
    {
        internal Point[] controlPoints;
        internal double[] weights, knots;
        internal int degree;

        public int Degree { get { return degree; } }
        public bool IsRational { get { return weights.Any(w => Math.Abs(w - weights[0]) > ProtoCore.Utils.MathUtils.Tolerance); } }

        public static NurbsCurve ByControlPointsWeightsKnots(IEnumerable<Point> controlVertices, double[] weights, double[] knots, int degree)
        {
            var points = controlVertices.ToArray();
            if (weights.Length != points.Length || knots.Length != points.Length + degree + 1)
                throw new ArgumentException("A NURBS curve needs one weight per control point and control points + degree + 1 knots.");
            return new NurbsCurve { controlPoints = points, weights = (double[])weights.Clone(), knots = (double[])knots.Clone(), degree = degree };
        }

        /// <summary>
        /// Unit weights and clamped, evenly spaced knots.
        /// </summary>
        public static NurbsCurve ByControlPoints(IEnumerable<Point> points, int degree)
        {
            var controlPoints = points.ToArray();
            int spans = controlPoints.Length - degree;
            var knots = Enumerable.Range(0, controlPoints.Length + degree + 1).Select(i => (double)Math.Min(Math.Max(i - degree, 0), spans)).ToArray();
            return ByControlPointsWeightsKnots(controlPoints, Enumerable.Repeat(1.0, controlPoints.Length).ToArray(), knots, degree);
        }

        /// <summary>
        /// The exact rational quadratic form of an elliptic arc: centre + cos(t) a + sin(t) b for
        /// t from 0 to the sweep, in segments of at most a quarter turn.
        /// </summary>
        internal static NurbsCurve Conic(Xyz center, Xyz a, Xyz b, double sweep)
        {
            int segments = (int)Math.Ceiling(sweep / (Math.PI / 2) - 1e-9);
            double step = sweep / segments, w = Math.Cos(step / 2);
            var points = Enumerable.Range(0, 2 * segments + 1).Select(i => new Point(center + (i % 2 == 1 ? 1 / w : 1) * (Math.Cos(i * step / 2) * a + Math.Sin(i * step / 2) * b)));
            var weights = Enumerable.Range(0, 2 * segments + 1).Select(i => i % 2 == 1 ? w : 1);
            var knots = Enumerable.Range(0, 2 * segments + 4).Select(i => (double)Math.Min(Math.Max((i - 1) / 2, 0), segments));
            return ByControlPointsWeightsKnots(points, weights.ToArray(), knots.ToArray(), 2);
        }

        public double[] Knots()
        {
            return (double[])knots.Clone();
        }

        public double[] Weights()
        {
            return (double[])weights.Clone();
        }

        public Point[] ControlPoints()
        {
            return (Point[])controlPoints.Clone();
        }

        public override NurbsCurve ToNurbsCurve()
        {
            return this;
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return ByControlPointsWeightsKnots(controlPoints.Select(p => (Point)p.Transform(cs)), weights, knots, degree);
        }
    }

    /// <summary>
    /// Keeps its curves in the order given; they are not checked to meet end to end.
    /// </summary>
    [Serializable]
    public class PolyCurve : Curve
    {
        internal Curve[] curves;

        public static PolyCurve ByJoinedCurves(IEnumerable<Curve> curves)
        {
            return new PolyCurve { curves = curves.ToArray() };
        }

        public Curve[] Curves()
        {
            return (Curve[])curves.Clone();
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return ByJoinedCurves(curves.Select(c => (Curve)c.Transform(cs)));
        }
    }

    /// <summary>
    /// Kept as a coordinate system at its centre (unit axes, width along X, height along Y);
    /// its curves are the four sides.
    /// </summary>
    [Serializable]
    public class Rectangle : PolyCurve
    {
        internal CoordinateSystem frame;
        internal double width, height;

        public Point[] Points { get { return Corners().Select(c => new Point(c)).ToArray(); } }
        public double Width { get { return width; } }
        public double Height { get { return height; } }
        public CoordinateSystem ContextCoordinateSystem { get { return frame; } }

        public Point Center()
        {
            return new Point(frame.Origin);
        }

        /// <summary>
        /// Centred on the coordinate system's origin, the width along its X axis and the length
        /// along its Y axis.
        /// </summary>
        public static Rectangle ByWidthLength(CoordinateSystem coordinateSystem, double width, double length)
        {
            var x = coordinateSystem.XAxis.V.Unit();
            var z = x.Cross(coordinateSystem.YDirection).Unit();
            var rectangle = new Rectangle { frame = CoordinateSystem.ByColumns(coordinateSystem.Origin, x, z.Cross(x), z), width = width, height = length };
            var corners = rectangle.Corners();
            rectangle.curves = Enumerable.Range(0, 4).Select(i => (Curve)new Line { start = corners[i], end = corners[(i + 1) % 4] }).ToArray();
            return rectangle;
        }

        /// <summary>
        /// Four corners in order around the rectangle.
        /// </summary>
        public static Rectangle ByCornerPoints(IEnumerable<Point> points)
        {
            var p = points.Select(point => point.P).ToArray();
            var x = p[1] - p[0];
            var y = p[2] - p[1];
            var center = 0.25 * (p[0] + p[1] + p[2] + p[3]);
            return ByWidthLength(CoordinateSystem.ByColumns(center, x, y, x.Cross(y)), x.Length, y.Length);
        }

        public override Geometry Transform(CoordinateSystem cs)
        {
            return ByCornerPoints(Points.Select(p => (Point)p.Transform(cs)));
        }

        private Xyz[] Corners()
        {
            Xyz c = frame.Origin, x = 0.5 * width * frame.XAxis.V, y = 0.5 * height * frame.YDirection;
            return new[] { c - x - y, c + x - y, c + x + y, c - x + y };
        }
    }
}
