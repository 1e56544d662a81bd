/*
 * Shared helpers for the converters: host detection, unit lookup, geometry transformation and
 * small extension methods. The static constructor runs once, logs whether the host process is
 * Revit and collects the types in this assembly that implement IConverter<T>, exposed as
 * ConverterTypes. Outside Revit the unit lookups fall back to meters ("m" and a factor of 1000),
 * and inside Revit they log any error. Transform applies a coordinate system to Dynamo entities,
 * rebuilding some curve types from transformed points when the library transform leaves them
 * unchanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Autodesk.DesignScript.Geometry;

using System.Diagnostics;
using System.Reflection;

using Evnolio.Logger;
using Evnolio.Serialization;
using Evnolio.SDK;
using Evnolio.Dynamo.Converters.SceneElements;

namespace Evnolio.Dynamo.Converters
{
    public static class Utils
    {
        /// <summary>
        /// Tag key for the Evnolio id on converted geometry; EvnolioVector writes the same literal.
        /// </summary>
        public const string EvnolioIdTagName = "evnolioId";

        private const string revitProcessName = "Revit";
        private const string defaultDynamoUnits = "m";

        private static readonly ILogger logger;

        private static readonly bool isRevitProcess;

        static Utils()
        {
            logger = LogHelper.GetLogger("Evnolio.Dynamo");

            isRevitProcess = string.Equals(Process.GetCurrentProcess().ProcessName, revitProcessName, StringComparison.InvariantCultureIgnoreCase);
            logger.Info("Dynamo is running {0} Revit.", isRevitProcess ? "under" : "without");

            // A type qualifies if any interface it implements is a constructed IConverter<T>.
            converterTypes = typeof(Utils).Assembly.GetTypes().Where(t => t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConverter<>))
            ).ToList();
        }

        private static readonly List<Type> converterTypes;
        public static List<Type> ConverterTypes { get { return converterTypes; } }

        /// <summary>
        /// Returns the Revit document's unit name inside Revit, "m" outside it, and an empty string
        /// if reading the document fails; callers treat empty as no conversion.
        /// </summary>
        internal static string GetLinkedDocumentUnit()
        {
            if (!isRevitProcess)
                return defaultDynamoUnits;

            try
            {
                return RevitUnitUtils.GetLinkedDocumentUnit();
            }
            catch (Exception e)
            {
                logger.Error("Failed to get current revit document's units. {0}", e);
            }

            return string.Empty;
        }


        internal static double ConvertToDocumentUnits(double value, string fromUnit)
        {
            var dnUnit = GetLinkedDocumentUnit();
            // An empty or matching unit returns the value untouched, e.g. 2.5 with fromUnit equal
            // to the document unit stays 2.5.
            if (string.IsNullOrEmpty(dnUnit) || string.IsNullOrEmpty(fromUnit) || dnUnit == fromUnit)
                return value;

            return Units.Convert(fromUnit, dnUnit, value);
        }

        internal static double GetUnitsScaleToMM()
        {
            // 1000 millimeters per meter, used outside Revit and when the Revit query throws.
            double unitScale = 1000.0f;

            if (!isRevitProcess)
                return unitScale;

            try
            {
                return RevitUnitUtils.GetUnitsScaleToMM();
            }
            catch (Exception e)
            {
                logger.Error("Failed to get current revit document's units. {0}", e);
            }

            return unitScale;
        }

        /// <summary>
        /// Tries the library transform first and, for lines, rectangles, arcs, circles and
        /// ellipses, checks whether the result differs from the input; if not, the shape is rebuilt
        /// from separately transformed points or control points. Any exception is logged and the
        /// input entity is returned.
        /// </summary>
        internal static DesignScriptEntity Transform(this DesignScriptEntity entity, CoordinateSystem cs)
        {
            try
            {
                var line = entity as Line;
                if (line != null)
                {
                    var l = line.Transform(cs);
                    if (!line.IsAlmostEqualTo(l))
                        return l;

                    // If either transformed endpoint is null, control falls through to the generic
                    // Geometry branch below.
                    using (var st = line.StartPoint.Transform(cs) as Point)
                    using (var ep = line.EndPoint.Transform(cs) as Point)
                    {
                        if (st != null && ep != null)
                            return Line.ByStartPointEndPoint(st, ep);
                    }
                }

                var rect = entity as Rectangle;
                if (rect != null)
                {
                    var r = rect.Transform(cs) as Rectangle;
                    // The first corner that differs shows the library transform took effect, so r
                    // is returned.
                    for (int i = 0; i < rect.Points.Count(); i++)
                    {
                        if (rect.Points[i].Equals(r.Points[i]))
                            continue;

                        return r;
                    }

                    var pts = rect.Points.Select(item => item.Transform(cs) as Point).ToList();
                    r = Rectangle.ByCornerPoints(pts);
                    pts.ForEach(p => p.Dispose());

                    return r;
                }

                var arc = entity as Arc;
                if (arc != null)
                {
                    var a = arc.Transform(cs) as Arc;

                    var mppts = arc.GetMiddlePoint();
                    var mipts = a.GetMiddlePoint();

                    // The arc counts as unchanged only when start, end and mid-arc points all
                    // equal the original's.
                    if (!arc.StartPoint.Equals(a.StartPoint) || 
                        !arc.EndPoint.Equals(a.EndPoint)     ||
                        !Point.ByCoordinates(mppts[0], mppts[1], mppts[2]).Equals(Point.ByCoordinates(mipts[0], mipts[1], mipts[2])))
                        return a;

                    return TransformCurve(arc, cs);
                }

                if (entity is Circle || entity is Ellipse)
                {
                    var crv = entity as Curve;
                    var res = crv.Transform(cs);

                    if (!crv.IsAlmostEqualTo(res))
                        return res;

                    return TransformCurve(crv, cs);
                }

                // Each segment is rebuilt through its control points without a comparison, then
                // the segments are rejoined and disposed.
                var pc = entity as PolyCurve;
                if (pc != null)
                {
                    var ccrvs = new List<Curve>();

                    foreach (var c in pc.Curves())
                    {
                        ccrvs.Add(TransformCurve(c, cs));
                    }

                    var npc = PolyCurve.ByJoinedCurves(ccrvs);

                    ccrvs.ForEach(p => p.Dispose());

                    return npc;
                }

                // The order matters: the shapes above are Geometry too and would otherwise stop
                // here.
                var g1 = entity as Geometry;
                if (g1 != null)
                {
                    return g1.Transform(cs);
                }

                var m = entity as Mesh;
                if (m != null)
                {
                    var pts = m.VertexPositions.Select(el => el.Transform(cs) as Point).ToList();

                    return Mesh.ByPointsFaceIndices(pts, m.FaceIndices);
                }

                var v = entity as Vector;
                if (v != null)
                {
                    return v.Transform(cs);
                }

                return entity;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return entity;
            }
        }

        /// <summary>
        /// Transforms each NURBS control point and rebuilds the curve with the same weights, knots
        /// and degree; returns the input when no NURBS form is produced.
        /// </summary>
        private static Curve TransformCurve(Curve curve, CoordinateSystem cs)
        {
            var nurbs = curve.ToNurbsCurve();
            if (nurbs != null)
            {
                var cpoints = nurbs.ControlPoints().Select(item => item.Transform(cs) as Point).ToList();
                var newNurbs = NurbsCurve.ByControlPointsWeightsKnots(cpoints, nurbs.Weights(), nurbs.Knots(), nurbs.Degree);

                cpoints.ForEach(p => p.Dispose());
                return newNurbs;
            }
            return curve;
        }

        /// <summary>
        /// Evaluates the point at half the arc length, trying PointAtSegmentLength first and
        /// PointAtDistance if the first is missing at runtime.
        /// </summary>
        internal static List<double> GetMiddlePoint(this Arc arc)
        {
            var mpPoints = new List<double>();
            try
            {
                mpPoints = new List<double>() { arc.PointAtSegmentLength(arc.Length / 2.0).X, arc.PointAtSegmentLength(arc.Length / 2.0).Y, arc.PointAtSegmentLength(arc.Length / 2.0).Z };

            }
            catch (MissingMethodException)
            {
                mpPoints = new List<double>() { arc.PointAtDistance(arc.Length / 2.0).X, arc.PointAtDistance(arc.Length / 2.0).Y, arc.PointAtDistance(arc.Length / 2.0).Z };
            }

            return mpPoints;
        }

        internal static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// A difference in area between the surface and its NURBS form that exceeds the library
        /// tolerance, or any exception, counts as trimmed.
        /// </summary>
        internal static bool IsTrimmed(this Surface surface)
        {
            try
            {
                return Math.Abs(surface.Area - surface.ToNurbsSurface().Area) > ProtoCore.Utils.MathUtils.Tolerance;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// True only for a Dictionary&lt;string, object&gt; whose entry's ToString equals value
        /// exactly, e.g. ("primitive", "vector") matches {"primitive": "vector"}.
        /// </summary>
        internal static bool HasValue(this object obj, string propertyName, string value)
        {
            if (!(obj is Dictionary<string, object>))
                return false;

            var dict = obj as Dictionary<string, object>;
            object providedValue;
            return dict.TryGetValue(propertyName, out providedValue) && value == providedValue.ToString();
        }
    }
}
