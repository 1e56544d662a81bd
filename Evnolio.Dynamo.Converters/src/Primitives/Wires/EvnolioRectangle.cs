/*
 * Converts between a Dynamo Rectangle and a serializable record of center origin, width and
 * height, and optional axis and reference directions. SetEvnolioObject stores the axes only when
 * they differ from world Z and X, so a null value on the way back means the world default.
 * GetEvnolioObject builds a coordinate system from those axes and the origin, creates the
 * rectangle in it and tags it with the id. ApplyUnits converts the dimensions and origin only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using Autodesk.DesignScript.Geometry;

using Evnolio.Serialization;
using Evnolio.SDK;

namespace Evnolio.Dynamo.Converters.Primitives.Wires
{
    public class EvnolioRectangle:IConverter<Rectangle>, IUnitfullClass
    {
        const string primitive = "rectangle";

        [JsonProperty("id", true)]
        public string Id { get; set; }

        [JsonProperty("origin", false)]
        public List<double> Origin { get; private set; }
        [JsonProperty("dimensions", false)]
        public List<double> Dimensions { get; private set; }

        [JsonProperty("axis", true)]
        [XmlArray(IsNullable = true)]
        public double[] Axis { get; private set; }
        [JsonProperty("reference", true)]
        [XmlArray(IsNullable = true)]
        public double[] Reference { get; private set; }

        [JsonProperty("primitive", false)]
        public string Primitive { get { return primitive; } }

        [XmlIgnore]
        [JsonProperty("units", true)]
        public ObjectUnits Units { get; set; }

        /// <summary>
        /// An exact Rectangle target always matches; other data needs primitive "rectangle" and a
        /// target that accepts a Rectangle.
        /// </summary>
        public static bool CanConvert(object data, Type objectType)
        {
            if (typeof(Rectangle) == objectType)
            {
                return true;
            }

            return Utils.HasValue(data, "primitive", primitive)
                    && objectType.IsAssignableFrom(typeof(Rectangle));
        }

        public Rectangle GetEvnolioObject(object context = null)
        {
            Vector xAxis = Vector.XAxis();
            if (Reference != null)
            {
                xAxis = Vector.ByCoordinates(Reference[0], Reference[1], Reference[2]);
            }
            Vector zAxis = Vector.ZAxis();
            if (Axis != null)
            {
                zAxis = Vector.ByCoordinates(Axis[0], Axis[1], Axis[2]);
            }
            // Y is Z cross X, which keeps the frame right-handed; with the defaults, (0,0,1) cross
            // (1,0,0) gives (0,1,0).
            Vector yAxis = zAxis.Cross(xAxis);

            Point origin = Point.ByCoordinates(Origin[0], Origin[1], Origin[2]);
            CoordinateSystem cs = CoordinateSystem.ByOriginVectors(origin, xAxis, yAxis, zAxis);

            // Dimensions[0] is passed as the width and Dimensions[1] as the length, in the order
            // SetEvnolioObject writes Width then Height.
            Rectangle rectangle = Rectangle.ByWidthLength(cs, Dimensions[0], Dimensions[1]);

            // All helper geometry is disposed after the rectangle is built, since only the
            // rectangle is returned.
            xAxis.Dispose();
            zAxis.Dispose();
            yAxis.Dispose();
            origin.Dispose();
            cs.Dispose();

            if (!string.IsNullOrEmpty(Id))
            {
                rectangle.Tags.AddTag("evnolioId", Id);
            }

            return rectangle;
        }

        public void SetEvnolioObject(Rectangle rectangle, object context = null)
        {
            // Origin holds the rectangle's center, not a corner.
            Origin = new List<double> { rectangle.Center().X, rectangle.Center().Y, rectangle.Center().Z };
            Dimensions = new List<double> { rectangle.Width, rectangle.Height };

            var coordinateSystem = rectangle.ContextCoordinateSystem;
            // Axes equal to world X and Z leave Reference and Axis null, which GetEvnolioObject
            // reads as the default axes.
            if (!coordinateSystem.XAxis.Equals(Vector.XAxis()))
            {
                Reference = new double[] {
                    coordinateSystem.XAxis.X,
                    coordinateSystem.XAxis.Y,
                    coordinateSystem.XAxis.Z,
                };
            }
            if (!coordinateSystem.ZAxis.Equals(Vector.ZAxis()))
            {
                Axis = new double[] {
                    coordinateSystem.ZAxis.X,
                    coordinateSystem.ZAxis.Y,
                    coordinateSystem.ZAxis.Z,
                };
            }

            string unit = Utils.GetLinkedDocumentUnit();
            if(!string.IsNullOrEmpty(unit))
            {
                Units = new ObjectUnits();
                Units["dimensions"] = unit;
                Units["origin"] = unit;
            }
        }

        public void ApplyUnits()
        {
            string sceneUnit = Utils.GetLinkedDocumentUnit();
            if (string.IsNullOrEmpty(sceneUnit))
            {
                return;
            }

            // Axis and Reference are directions and have no unit entry, so only dimensions and
            // origin are converted, each only when its stored unit is set and differs from the
            // scene unit.
            string propertyUnit = Units["dimensions"];
            if (!string.IsNullOrEmpty(propertyUnit) && propertyUnit != sceneUnit)
            {
                Dimensions = Evnolio.SDK.Units.Convert(propertyUnit, sceneUnit, Dimensions).ToList();
            }

            propertyUnit = Units["origin"];
            if (!string.IsNullOrEmpty(propertyUnit) && propertyUnit != sceneUnit)
            {
                Origin = Evnolio.SDK.Units.Convert(propertyUnit, sceneUnit, Origin).ToList();
            }
        }
    }
}
