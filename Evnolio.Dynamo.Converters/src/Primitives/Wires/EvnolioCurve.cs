/*
 * Converts any curve to and from a NURBS description of degree, knots, control points and optional
 * weights, so lines, arcs and helices all come back as NurbsCurve. Only the control points get a
 * unit entry; degree, knots and weights carry none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Autodesk.DesignScript.Geometry;
using Line = Autodesk.DesignScript.Geometry.Line;

namespace Evnolio.Dynamo.Converters.Primitives.Wires
{
    public class EvnolioCurve : Serialization.IConverter<Curve>, Evnolio.Serialization.IUnitfullClass
    {
        [Evnolio.Serialization.JsonProperty("id", true)]
        public string Id { get; set; }

        [Evnolio.Serialization.JsonProperty("degree", false)]
        public int Degree { get; private set; }

        [Evnolio.Serialization.JsonProperty("knots", false)]
        public List<double> Knots { get; private set; }

        [Evnolio.Serialization.JsonProperty("controlPoints", false)]
        public List<List<double>> ControlPoints { get; private set; }

        [Evnolio.Serialization.JsonProperty("weights", true)]
        [XmlArray(IsNullable = true)]
        public List<double> Weights { get; private set; }

        private const string primitive = "curve";
        [Evnolio.Serialization.JsonProperty("primitive", false)]
        public string Primitive => primitive;

        [XmlIgnore]
        [Evnolio.Serialization.JsonProperty("units", true)]
        public Evnolio.Serialization.ObjectUnits Units { get; set; }

        /// <summary>
        /// Compares the exact runtime type of data, so types other than the four listed do not
        /// match here. A payload matches when its "primitive" value is "curve".
        /// </summary>
        public static Boolean CanConvert(object data, Type objectType)
        {
            var type = data.GetType();
            if (type == typeof(NurbsCurve) ||
                type == typeof(Curve) ||
                type == typeof(Helix) ||
                type == typeof(EllipseArc))
            {
                return true;
            }

            if (Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(Curve)))
                    return true;

            return false;
        }

        public Curve GetEvnolioObject(object context = null)
        {
            var controlPoints = (from el in this.ControlPoints
                                 select Point.ByCoordinates(el[0], el[1], el[2])).ToList();

            // Missing weights mean a non-rational curve, so every weight becomes 1.0; four control
            // points give [1, 1, 1, 1]. The lists are passed as they are, so the counts of control
            // points, weights and knots must be ones the NURBS constructor accepts for this
            // degree.
            if (this.Weights == null)
                this.Weights = Enumerable.Repeat(1.0, controlPoints.Count).ToList();

            var curve = NurbsCurve.ByControlPointsWeightsKnots(
                controlPoints,
                this.Weights.ToArray(),
                this.Knots.ToArray(),
                this.Degree
                );

            controlPoints.ForEach(p => p.Dispose());

            if (!string.IsNullOrEmpty(this.Id))
                curve.Tags.AddTag("evnolioId", this.Id);

            return curve;
        }

        public void SetEvnolioObject(Curve curve, object context = null)
        {
            // Every curve is first turned into its NURBS form so that one encoding covers all
            // curve types. Weights are stored only for rational curves, so a non-rational curve
            // leaves Weights unset and GetEvnolioObject rebuilds it with unit weights.
            var nurbsCurve = curve.ToNurbsCurve();

            this.Degree = nurbsCurve.Degree;
            this.Knots = nurbsCurve.Knots().ToList();

            if (nurbsCurve.IsRational)
                this.Weights = nurbsCurve.Weights().ToList();

            this.ControlPoints = new List<List<double>>();
            foreach (var item in from item in nurbsCurve.ControlPoints()
                                 select new List<double> { item.X, item.Y, item.Z })
            {
                this.ControlPoints.Add(item);
            }

            var unit = Utils.GetLinkedDocumentUnit();
            if (!string.IsNullOrEmpty(unit))
            {
                this.Units = new Serialization.ObjectUnits();
                this.Units["controlPoints"] = unit;
            }
        }

        public void ApplyUnits()
        {
            var documentUnit = Utils.GetLinkedDocumentUnit();

            if (string.IsNullOrEmpty(documentUnit))
                return;

            var propertyUnit = this.Units["controlPoints"];
            if (!string.IsNullOrEmpty(propertyUnit) && documentUnit != propertyUnit)
            {
                // Each [x, y, z] control point is converted separately.
                this.ControlPoints = this.ControlPoints.Select(controlPoint =>
                    SDK.Units.Convert(propertyUnit, documentUnit, controlPoint).ToList()).ToList();
            }
        }
    }
}
