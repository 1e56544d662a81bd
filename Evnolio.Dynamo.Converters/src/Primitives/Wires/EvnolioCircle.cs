/*
 * Converts a circle to and from its center, radius and optional axis, rebuilding it on a plane
 * through the center with that axis as normal. SetEvnolioObject records the linked document's unit
 * for the center and radius. ApplyUnits converts those two values into the current document's
 * unit, and the axis has no unit entry.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Autodesk.DesignScript.Geometry;

namespace Evnolio.Dynamo.Converters.Primitives.Wires
{
    public class EvnolioCircle: Serialization.IConverter<Circle>, Evnolio.Serialization.IUnitfullClass
    {
        [Evnolio.Serialization.JsonProperty("id", true)]
        public string Id { get; set; }

        [Evnolio.Serialization.JsonProperty("origin", false)]
        public List<double> Origin { get; private set; }

        [Evnolio.Serialization.JsonProperty("radius", false)]
        public double Radius { get; private set; }

        [Evnolio.Serialization.JsonProperty("axis", true)]
        [XmlArray(IsNullable = true)]
        public double[] Axis { get; private set; }

        private const string primitive = "circle";
        [Evnolio.Serialization.JsonProperty("primitive", false)]
        public string Primitive => primitive;

        [XmlIgnore]
        [Evnolio.Serialization.JsonProperty("units", true)]
        public Evnolio.Serialization.ObjectUnits Units { get; set; }


        public static bool CanConvert(object data, Type objectType)
        {
            if (typeof(Circle) == objectType)
                return true;

            if (Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(Circle)))
                return true;

            return false;
        }

        public Circle GetEvnolioObject(object context = null)
        {
            var origin = Point.ByCoordinates(
                this.Origin[0], this.Origin[1], this.Origin[2]
                );

            // Axis is null when the source circle's normal was Z, so Z is the default. A non-null
            // Axis must hold three values.
            var normal = Vector.ZAxis();

            if (this.Axis != null)
            {
                normal = Vector.ByCoordinates(
                this.Axis[0], this.Axis[1], this.Axis[2]
                );
            }

            var basePlane = Plane.ByOriginNormal(origin, normal);

            var circle = Circle.ByPlaneRadius(
                basePlane,
                this.Radius
                );

            // The point, vector and plane serve only as construction inputs and are disposed once
            // the circle exists.
            origin.Dispose();
            normal.Dispose();
            basePlane.Dispose();

            if (!string.IsNullOrEmpty(this.Id))
                circle.Tags.AddTag("evnolioId", this.Id);

            return circle;
        }

        public void SetEvnolioObject(Circle circle, object context = null)
        {
            this.Origin = new List<double> { circle.CenterPoint.X, circle.CenterPoint.Y, circle.CenterPoint.Z };

            this.Radius = circle.Radius;

            // Leaving Axis unset for a Z normal keeps the payload short; GetEvnolioObject falls
            // back to Z when it is null.
            if (!circle.Normal.Equals(Vector.ZAxis()))
            {
                this.Axis = new double[] { circle.Normal.X, circle.Normal.Y, circle.Normal.Z };
            }

            // Units stays unset when no linked document unit is found.
            var unit = Utils.GetLinkedDocumentUnit();
            if (!string.IsNullOrEmpty(unit))
            {
                Units = new Serialization.ObjectUnits();
                Units["origin"] = unit;
                Units["radius"] = unit;
            }
        }

        public void ApplyUnits()
        {
            // For example, with the origin recorded in one unit and the document in another, all
            // three coordinates and the radius are converted. A matching or missing recorded unit
            // leaves that value as it is, and no document unit leaves everything unchanged.
            var docUnit = Utils.GetLinkedDocumentUnit();

            if (string.IsNullOrEmpty(docUnit))
                return;

            var propUnit = Units["origin"];
            if (!string.IsNullOrEmpty(propUnit) && docUnit != propUnit)
            {
                Origin = SDK.Units.Convert(propUnit, docUnit, Origin).ToList();
            }

            propUnit = Units["radius"];
            if (!string.IsNullOrEmpty(propUnit) && docUnit != propUnit)
            {
                Radius = SDK.Units.Convert(propUnit, docUnit, Radius);
            }
        }
    }
}
