using System.Collections.Generic;
using System.Xml.Serialization;
using Autodesk.DesignScript.Geometry;
using Evnolio.Serialization;
using System;
using System.Linq;
using EvnolioSDK = Evnolio.SDK;

namespace Evnolio.Dynamo.Converters.Primitives.Wires {
    /// <summary>
    /// Converts a Dynamo <see cref="Ellipse"/> object into a Evnolio ellipse object and vice versa.
    /// </summary>
    public class EvnolioEllipse : IConverter<Ellipse>, IUnitfullClass {
        /// <summary>
        /// Value written to and matched against the "primitive" field.
        /// </summary>
        private const string primitive = "ellipse";

        /// <summary>
        /// The optional Id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { set; get; }

        /// <summary>
        /// The center point in XYZ coordinates system.
        /// </summary>
        [JsonProperty("origin", false)]
        public List<double> Origin { get; private set; }

        /// <summary>
        /// The value of the Major radius.
        /// </summary>
        [JsonProperty("majorRadius", false)]
        public double MajorRadius { get; private set; }

        /// <summary>
        /// The value of the Minor radius.
        /// </summary>
        [JsonProperty("minorRadius", false)]
        public double MinorRadius { get; private set; }

        /// <summary>
        /// If it is null then positive Z axis is used.
        /// </summary>
        [JsonProperty("axis", true)]
        [XmlArray(IsNullable = true)]
        public double[] Axis { get; private set; }

        /// <summary>
        /// If it is null then positive X axis is used.
        /// </summary>
        [XmlArray(IsNullable = true)]
        [JsonProperty("reference", true)]
        public double[] Reference { get; private set; }

        /// <summary>
        /// String "ellipse".
        /// </summary>
        [JsonProperty("primitive", false)]
        public string Primitive {
            get { return primitive; }
        }

        /// <summary>
        /// The object containing units Ids corresponding fields of this element.
        /// </summary>
        [JsonProperty("units", true)]
        [XmlIgnore]
        public ObjectUnits Units { get; set; }

        /// <summary>
        /// Checks if the passed data can be converted to <see cref="EvnolioEllipse"/>.
        /// </summary>
        /// <param name="data"> An object from Newtonsoft.Json.Linq deserialization.
        /// It could be: null, string, true, false, integer, double, datetime, <see cref="JObject"/>, <see cref="JArray"/>. </param>
        /// <param name="objectType">Type of the object which should be deserialized from passed data.</param>
        /// <returns>true if the data is an ellipse representation otherwise false.</returns>
        public static bool CanConvert(object data, Type objectType) {
            // Exporting a Dynamo Ellipse is accepted without looking at the data.
            if (typeof(Ellipse) == objectType) return true;
            return Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(Ellipse));
        }

        /// <summary>
        /// Creates a Dynamo <see cref="Ellipse"/> object from <see cref="EvnolioEllipse"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <returns>A Dynamo <see cref="Ellipse"/> object</returns>
        public Ellipse GetEvnolioObject(object context = null) {
            Vector xAxis = Vector.XAxis();
            if (Reference != null) {
                xAxis = Vector.ByCoordinates(Reference[0], Reference[1], Reference[2]);
            }
            Vector zAxis = Vector.ZAxis();
            if (Axis != null) {
                zAxis = Vector.ByCoordinates(Axis[0], Axis[1], Axis[2]);
            }
            // Z cross X gives a right-handed Y. E.g. X (1,0,0), Z (0,0,1) gives Y (0,1,0).
            Vector yAxis = zAxis.Cross(xAxis);
            var point = Point.ByCoordinates(Origin[0], Origin[1], Origin[2]);
            var plane = Plane.ByOriginXAxisYAxis(point, xAxis, yAxis);
            // The major radius lies along the reference direction, so Reference must point along
            // the major axis.
            var ellipse = Ellipse.ByPlaneRadii(plane, MajorRadius, MinorRadius);
            // The temporary vectors, point and plane are released at once since only the ellipse
            // is returned.
            xAxis.Dispose();
            zAxis.Dispose();
            yAxis.Dispose();
            point.Dispose();
            plane.Dispose();
            // Tagging lets an instance find this ellipse by its id.
            if (!string.IsNullOrEmpty(Id)) {
                ellipse.Tags.AddTag("evnolioId", Id);
            }
            return ellipse;
        }

        /// <summary>
        /// Reinitializes the fields of <see cref="EvnolioEllipse"/> instance.
        /// </summary>
        /// <param name="ellipse"></param>
        /// <param name="context"></param>
        public void SetEvnolioObject(Ellipse ellipse, object context = null) {
            Origin = new List<double> { ellipse.CenterPoint.X, ellipse.CenterPoint.Y, ellipse.CenterPoint.Z };
            // Axis and reference are always written here, even when they match the defaults.
            Axis = new double[] { ellipse.Normal.X, ellipse.Normal.Y, ellipse.Normal.Z };
            Reference = new double[] { ellipse.MajorAxis.X, ellipse.MajorAxis.Y, ellipse.MajorAxis.Z };
            // The major and minor axis vectors carry the radii as their lengths.
            MajorRadius = ellipse.MajorAxis.Length;
            MinorRadius = ellipse.MinorAxis.Length;
            var documentUnit = Utils.GetLinkedDocumentUnit();
            // Units are recorded only when a linked document unit exists; otherwise Units stays
            // unset.
            if (!string.IsNullOrEmpty(documentUnit)) {
                Units = new ObjectUnits();
                Units["origin"] = documentUnit;
                Units["majorRadius"] = documentUnit;
                Units["minorRadius"] = documentUnit;
            }
        }

        /// <summary>
        /// Converts lengths from each field's unit to the document unit; directions are unitless
        /// and left as is.
        /// </summary>
        public void ApplyUnits() {
            var documentUnit = Utils.GetLinkedDocumentUnit();
            // Without a document unit nothing is converted; Units must be set past this point.
            if (string.IsNullOrEmpty(documentUnit)) return;
            string elementUnit = Units["majorRadius"];
            // Fields with no unit or already in the document unit are kept unchanged. E.g. 1000 mm
            // to m gives 1.
            if (!string.IsNullOrEmpty(elementUnit) && documentUnit != elementUnit) {
                MajorRadius = EvnolioSDK.Units.Convert(elementUnit, documentUnit, MajorRadius);
            }
            elementUnit = Units["minorRadius"];
            if (!string.IsNullOrEmpty(elementUnit) && documentUnit != elementUnit) {
                MinorRadius = EvnolioSDK.Units.Convert(elementUnit, documentUnit, MinorRadius);
            }
            elementUnit = Units["origin"];
            if (!string.IsNullOrEmpty(elementUnit) && documentUnit != elementUnit) {
                // The origin is converted component by component.
                Origin = EvnolioSDK.Units.Convert(elementUnit, documentUnit, Origin).ToList();
            }
        }
    }
}
