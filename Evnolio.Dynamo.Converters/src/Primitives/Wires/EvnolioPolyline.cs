/*
 * Converts degree-1 curves to and from a list of vertex points, rebuilding them as degree-1 NURBS
 * curves through those points. The linked document's unit is recorded for the points and later
 * applied by ApplyUnits.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

using Autodesk.DesignScript.Geometry;
using Line = Autodesk.DesignScript.Geometry.Line;

namespace Evnolio.Dynamo.Converters.Primitives.Wires
{
    public class EvnolioPolyline : Serialization.IConverter<Curve>, Evnolio.Serialization.IUnitfullClass
    {
        [Evnolio.Serialization.JsonProperty("id", true)]
        public string Id { get; set; }

        [Evnolio.Serialization.JsonProperty("points", false)]
        public List<List<double>> Points { get; private set; }

        private const string primitive = "polyline";
        [Evnolio.Serialization.JsonProperty("primitive", false)]
        public string Primitive => primitive;

        [XmlIgnore]
        [Evnolio.Serialization.JsonProperty("units", true)]
        public Evnolio.Serialization.ObjectUnits Units { get; set; }

        /// <summary>
        /// Line requests are refused first, so a straight line goes to another converter even
        /// though it has degree 1. Any other live curve qualifies only when its NURBS form has
        /// degree 1.
        /// </summary>
        public static Boolean CanConvert(object data, Type objectType)
        {
            if (objectType == typeof(Line))
                return false;

            if (data is Curve curve)
                return curve.ToNurbsCurve().Degree == 1;

            if (Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(Curve)))
                return true;

            return false;
        }

        public Curve GetEvnolioObject(object context = null)
        {
            var points = (from point in this.Points
                          select Point.ByCoordinates(point[0], point[1], point[2])).ToList();

            // With degree 1 the control points are the vertices, so a three-segment polyline
            // stored as four points comes back with the same four corners.
            var curve = NurbsCurve.ByControlPoints(points, 1);
            points.ForEach(p => p.Dispose());

            if (!string.IsNullOrEmpty(this.Id))
                curve.Tags.AddTag("evnolioId", this.Id);

            return curve;
        }

        public void SetEvnolioObject(Curve curve, object context = null)
        {
            var nurbsCurve = curve.ToNurbsCurve();
            // For a degree-1 curve the control points are exactly its vertices.
            this.Points = (from point in nurbsCurve.ControlPoints() select new List<double>() { point.X, point.Y, point.Z }).ToList();

            var unit = Utils.GetLinkedDocumentUnit();
            if (!string.IsNullOrEmpty(unit))
            {
                this.Units = new Serialization.ObjectUnits();
                this.Units["points"] = unit;
            }
        }

        public void ApplyUnits()
        {
            var documentUnit = Utils.GetLinkedDocumentUnit();

            if (string.IsNullOrEmpty(documentUnit))
                return;

            var propertyUnit = this.Units["points"];
            if (!string.IsNullOrEmpty(propertyUnit) && documentUnit != propertyUnit)
            {
                // Each [x, y, z] point is converted separately. Nothing changes when the document
                // has no unit or the recorded unit matches it.
                this.Points = this.Points.Select(coord =>
                    SDK.Units.Convert(propertyUnit, documentUnit, coord).ToList()).ToList();
            }
        }
    }
}
