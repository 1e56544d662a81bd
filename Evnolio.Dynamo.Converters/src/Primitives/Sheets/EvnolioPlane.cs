/*
 * Converts a plane to and from an origin and a normal, each stored as an [x, y, z] list. It
 * records the linked document's unit for both values so that ApplyUnits can later convert them
 * into the current document's unit. Only the "origin" and "normal" entries of Units are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Autodesk.DesignScript.Geometry;

namespace Evnolio.Dynamo.Converters.Primitives.Sheets
{
    public class EvnolioPlane : Serialization.IConverter<Plane>, Evnolio.Serialization.IUnitfullClass
    {
        [Evnolio.Serialization.JsonProperty("id", true)]
        public string Id { get; set; }

        private const string primitive = "plane";
        [Evnolio.Serialization.JsonProperty("primitive", false)]
        public string Primitive => primitive;

        [Evnolio.Serialization.JsonProperty("origin", false)]
        public List<double> Origin { get; private set; }

        [Evnolio.Serialization.JsonProperty("normal", false)]
        public List<double> Normal { get; private set; }

        [Evnolio.Serialization.JsonProperty("units", true)]
        [XmlIgnore]
        public Evnolio.Serialization.ObjectUnits Units { get; set; }

        public static Boolean CanConvert(object data, Type objectType)
        {
            if (typeof(Plane) == objectType)
                return true;

            if (Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(Plane)))
                return true;

            return false;
        }

        public Plane GetEvnolioObject(object context = null)
        {
            // Only the first three entries of each list are read, so both lists must hold at least
            // three values. The temporary point and vector are disposed right after the plane is
            // built and are not used again.
            var origin = Point.ByCoordinates(this.Origin[0], this.Origin[1], this.Origin[2]);
            var normal = Vector.ByCoordinates(this.Normal[0], this.Normal[1], this.Normal[2]);

            var plane = Plane.ByOriginNormal(origin, normal);

            origin.Dispose();
            normal.Dispose();

            if (!string.IsNullOrEmpty(this.Id))
                plane.Tags.AddTag("evnolioId", this.Id);

            return plane;
        }

        public void SetEvnolioObject(Plane plane, object context = null)
        {
            this.Origin = new List<double> { plane.Origin.X, plane.Origin.Y, plane.Origin.Z };
            this.Normal = new List<double> { plane.Normal.X, plane.Normal.Y, plane.Normal.Z };

            // Units is created only when a linked document reports a unit; otherwise it stays
            // unset.
            var unit = Utils.GetLinkedDocumentUnit();
            if (!string.IsNullOrEmpty(unit))
            {
                this.Units = new Serialization.ObjectUnits();
                this.Units["origin"] = unit;
                this.Units["normal"] = unit;
            }
        }

        public void ApplyUnits()
        {
            // Returns unchanged when the document has no unit. Each list is converted only when
            // its recorded unit is present and differs from the document's. For example, an origin
            // recorded in one unit inside a document using another has all three coordinates
            // converted, and the normal is converted the same way.
            var docUnit = Utils.GetLinkedDocumentUnit();

            if (string.IsNullOrEmpty(docUnit))
                return;

            var propUnit = this.Units["origin"];
            if (!string.IsNullOrEmpty(propUnit) && docUnit != propUnit)
            {
                this.Origin = SDK.Units.Convert(propUnit, docUnit, this.Origin).ToList();
            }

            propUnit = this.Units["normal"];
            if (!string.IsNullOrEmpty(propUnit) && docUnit != propUnit)
            {
                this.Normal = SDK.Units.Convert(propUnit, docUnit, this.Normal).ToList();
            }
        }
    }
}
