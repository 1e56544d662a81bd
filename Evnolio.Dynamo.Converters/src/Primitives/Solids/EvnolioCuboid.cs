using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.DesignScript.Geometry;
using Evnolio.Serialization;
using EvnolioSDK = Evnolio.SDK;

namespace Evnolio.Dynamo.Converters.Primitives.Solids {
    /// <summary>
    /// Converts a Dynamo <see cref="Cuboid"/> object into a Evnolio block object and vice versa.
    /// </summary>
    public class EvnolioCuboid : IConverter<Cuboid>, IUnitfullClass {
        /// <summary>
        /// Value written to and matched against the "primitive" field.
        /// </summary>
        private const string primitive = "block";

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
        /// The dimensions of this box.
        /// </summary>
        [JsonProperty("dimensions", false)]
        public List<double> Dimensions { get; private set; }

        /// <summary>
        /// If it is null then positive Z axis is used.
        /// </summary>
        [JsonProperty("axis", true)]
        [XmlArray(IsNullable = true)]
        public double[] Axis { get; private set; }

        /// <summary>
        /// If it is null then positive X axis is used.
        /// </summary>
        [JsonProperty("reference", true)]
        [XmlArray(IsNullable = true)]
        public double[] Reference { get; private set; }

        /// <summary>
        /// String "block".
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
        /// Checks if the passed data can be converted to <see cref="EvnolioCuboid"/>.
        /// </summary>
        /// <param name="data"> An object from Newtonsoft.Json.Linq deserialization.
        /// It could be: null, string, true, false, integer, double, datetime, <see cref="JObject"/>, <see cref="JArray"/>. </param>
        /// <param name="objectType">Type of the object which should be deserialized from passed data.</param>
        /// <returns>true if the data is an cuboid representation otherwise false.</returns>
        public static bool CanConvert(object data, Type objectType) {
            // Exporting a Dynamo Cuboid is accepted without looking at the data.
            if (typeof(Cuboid) == objectType) {
                return true;
            }
            return Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(Cuboid));
        }
        /// <summary>
        /// Creates a Dynamo <see cref="Cuboid"/> object from <see cref="EvnolioCuboid"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <returns>A Dynamo <see cref="Cuboid"/> object</returns>
        public Cuboid GetEvnolioObject(object context = null) {
            Vector xAxis = Vector.XAxis();
            if (Reference != null) {
                xAxis = Vector.ByCoordinates(Reference[0], Reference[1], Reference[2]);
            }
            Vector zAxis = Vector.ZAxis();
            if (Axis != null) {
                zAxis = Vector.ByCoordinates(Axis[0], Axis[1], Axis[2]);
            }
            // Z cross X gives a right-handed Y so the plane axes match the block orientation.
            Vector yAxis = zAxis.Cross(xAxis);
            var point = Point.ByCoordinates(Origin[0], Origin[1], Origin[2]);
            var plane = Plane.ByOriginXAxisYAxis(point, xAxis, yAxis);
            // Dimensions are read in order width, length, height, matching the order written on
            // export.
            var cuboid = Cuboid.ByLengths(CoordinateSystem.ByPlane(plane), Dimensions[0], Dimensions[1], Dimensions[2]);
            // The temporary vectors, point and plane are released at once since only the cuboid is
            // returned.
            xAxis.Dispose();
            yAxis.Dispose();
            zAxis.Dispose();
            point.Dispose();
            plane.Dispose();
            // Tagging lets an instance find this block by its id.
            if (!string.IsNullOrEmpty(Id)) {
                cuboid.Tags.AddTag("evnolioId", Id);
            }
            return cuboid;
        }

        /// <summary>
        /// Reinitializes the fields of <see cref="EvnolioCuboid"/> instance.
        /// </summary>
        /// <param name="cuboid"></param>
        /// <param name="context"></param>
        public void SetEvnolioObject(Cuboid cuboid, object context = null) {
            // The origin is the average of all vertices
            double x = 0;
            double y = 0;
            double z = 0;
            // The cuboid's eight corners are averaged; e.g. corners spanning 0 to 2 on each axis
            // give (1,1,1).
            int count = cuboid.Vertices.Length;
            for (int i = 0; i < count; i++)
            {
                var p = cuboid.Vertices[i].PointGeometry;
                x += p.X;
                y += p.Y;
                z += p.Z;                
            }
            // Divides by the vertex count; a cuboid with no vertices would give NaN.
            Origin = new List<double> { x/count, y / count, z/ count};
            // Same order that GetEvnolioObject reads back.
            Dimensions = new List<double> { cuboid.Width, cuboid.Length, cuboid.Height };
            var coordinateSystem = cuboid.ContextCoordinateSystem;
            // Reference and Axis are written only when they differ from the defaults, so null
            // means the world axis.
            if (!coordinateSystem.XAxis.Equals(Vector.XAxis())) {
                Reference = new[] { coordinateSystem.XAxis.X, coordinateSystem.XAxis.Y, coordinateSystem.XAxis.Z };
            }
            if (!coordinateSystem.ZAxis.Equals(Vector.ZAxis())) {
                Axis = new[] { coordinateSystem.ZAxis.X, coordinateSystem.ZAxis.Y, coordinateSystem.ZAxis.Z };
            }
            var documentUnit = Utils.GetLinkedDocumentUnit();
            // Units are recorded only when a linked document unit exists; otherwise Units stays
            // unset.
            if (!string.IsNullOrEmpty(documentUnit)) {
                Units = new ObjectUnits();
                Units["dimensions"] = documentUnit;
                Units["origin"] = documentUnit;
            }
        }
        /// <summary>
        /// Converts dimensions and origin to the document unit; orientation vectors are unitless.
        /// </summary>
        public void ApplyUnits() {
            string documentUnit = Utils.GetLinkedDocumentUnit();
            // Without a document unit nothing is converted; Units must be set past this point.
            if (string.IsNullOrEmpty(documentUnit)) {
                return;
            }
            string elementUnit = Units["dimensions"];
            // Fields with no unit or already in the document unit are kept unchanged.
            if (!string.IsNullOrEmpty(elementUnit) && elementUnit != documentUnit) {
                // Each dimension converts on its own. E.g. 100 cm to m gives 1.
                Dimensions = EvnolioSDK.Units.Convert(elementUnit, documentUnit, Dimensions).ToList();
            }
            elementUnit = Units["origin"];
            if (!string.IsNullOrEmpty(elementUnit) && elementUnit != documentUnit) {
                Origin = EvnolioSDK.Units.Convert(elementUnit, documentUnit, Origin).ToList();
            }
        }
    }
}
