/*
 * Converts between a Dynamo Point and a serializable record holding its coordinates as a
 * three-value list. SetEvnolioObject captures x, y, z and records the linked document unit.
 * ApplyUnits rescales the coordinates to the current document unit, and GetEvnolioObject builds
 * the Point and tags it with the id when one is set.
 */
using Autodesk.DesignScript.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Evnolio.Serialization;
using Evnolio.SDK;

namespace Evnolio.Dynamo.Converters.Primitives
{
    public class EvnolioPoint : IConverter<Point>, IUnitfullClass
    {
        const string primitive = "point";

        [JsonProperty("primitive", false)]
        public string Primitive { get { return primitive; } }

        [JsonProperty("id", true)]
        public string Id { get; set; }

        [JsonProperty("point", false)]
        public List<double> Point { get; private set; }

        [XmlIgnore]
        [JsonProperty("units", true)]
        public ObjectUnits Units { get; set; }

        /// <summary>
        /// An exact Point target always matches; otherwise the data needs primitive "point" and a
        /// target type that accepts a Point.
        /// </summary>
        public static bool CanConvert(object data, Type objectType)
        {
            if (typeof(Point) == objectType)
            {
                return true;
            }

            return Utils.HasValue(data, "primitive", primitive) 
                    && objectType.IsAssignableFrom(typeof(Point));
        }

        public Point GetEvnolioObject(object context = null)
        {
            Point point = Autodesk.DesignScript.Geometry.Point.ByCoordinates(Point[0], Point[1], Point[2]);

            if (!string.IsNullOrEmpty(Id))
            {
                point.Tags.AddTag("evnolioId", Id);
            }

            return point;
        }

        public void SetEvnolioObject(Point point, object context = null)
        {
            Point = new List<double>() { point.X, point.Y, point.Z };

            string unit = Utils.GetLinkedDocumentUnit();
            if(!string.IsNullOrEmpty(unit))
            {
                Units = new ObjectUnits();
                // The unit key is the primitive constant "point", which is also the JSON name of
                // the coordinate property.
                Units[primitive] = unit;
            }
        }

        public void ApplyUnits()
        {
            string sceneUnit = Utils.GetLinkedDocumentUnit();
            if (string.IsNullOrEmpty(sceneUnit))
            {
                return;
            }

            string propertyUnit = Units[primitive];
            // Converts only when a stored unit exists and differs from the scene unit; an empty
            // scene unit has already returned with the values untouched.
            if (!string.IsNullOrEmpty(propertyUnit) && propertyUnit != sceneUnit)
            {
                Point = Evnolio.SDK.Units.Convert(propertyUnit, sceneUnit, Point).ToList();
            }
        }
    }
}
