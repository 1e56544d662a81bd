using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.DesignScript.Geometry;
using Evnolio.Serialization;
using EvnolioSDK = Evnolio.SDK;

namespace Evnolio.Dynamo.Converters.Primitives.Solids {
    /// <summary>
    /// Converts a Dynamo <see cref="Sphere"/> object into a Evnolio sphere object and vice versa.
    /// The orientation of the <see cref="Sphere"/> like a round ball is not important therefore is has only XYZ
    /// coordinates of its center and its radius
    /// </summary>
    public class EvnolioSphere : IConverter<Sphere>, IUnitfullClass {
        /// <summary>
        /// Value written to and matched against the "primitive" field.
        /// </summary>
        private const string primitive = "sphere";

        /// <summary>
        /// The optional Id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { set; get; }

        /// <summary>
        /// String "sphere".
        /// </summary>
        [JsonProperty("primitive", false)]
        public string Primitive {
            get { return primitive; }
        }

        /// <summary>
        /// The center point in XYZ coordinates system.
        /// </summary>
        [JsonProperty("origin", false)]
        public List<double> Origin { get; private set; }

        /// <summary>
        /// The value of the radius.
        /// </summary>
        [JsonProperty("radius", false)]
        public double Radius { get; private set; }

        /// <summary>
        /// The object containing units Ids corresponding fields of this element.
        /// </summary>
        [JsonProperty("units", true)]
        [XmlIgnore]
        public ObjectUnits Units { get; set; }

        /// <summary>
        /// Checks if the passed data can be converted to <see cref="EvnolioSphere"/>.
        /// </summary>
        /// <param name="data"> An object from Newtonsoft.Json.Linq deserialization.
        /// It could be: null, string, true, false, integer, double, datetime, <see cref="JObject"/>, <see cref="JArray"/>. </param>
        /// <param name="objectType">Type of the object which should be deserialized from passed data.</param>
        /// <returns>true if the data is a sphere representation otherwise false.</returns>
        public static bool CanConvert(object data, Type objectType) {
            // Exporting a Dynamo Sphere is accepted without looking at the data.
            if (typeof(Sphere) == objectType) {
                return true;
            }
            return Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(Sphere));
        }

        /// <summary>
        /// Creates a Dynamo <see cref="Sphere"/> object from <see cref="EvnolioSphere"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <returns>A Dynamo <see cref="Sphere"/> object</returns>
        public Sphere GetEvnolioObject(object context = null) {
            var point = Point.ByCoordinates(Origin[0], Origin[1], Origin[2]);
            var sphere = Sphere.ByCenterPointRadius(point, Radius);
            // The center point is only needed to build the sphere and is released right after.
            point.Dispose();
            // Tagging lets an instance find this sphere by its id.
            if (!string.IsNullOrEmpty(Id)) {
                sphere.Tags.AddTag("evnolioId", Id);
            }
            return sphere;
        }

        /// <summary>
        /// Reinitializes the fields of <see cref="EvnolioSphere"/> instance.
        /// </summary>
        /// <param name="sphere"></param>
        /// <param name="context"></param>
        public void SetEvnolioObject(Sphere sphere, object context = null) {
            Origin = new List<double> { sphere.CenterPoint.X, sphere.CenterPoint.Y, sphere.CenterPoint.Z };
            Radius = sphere.Radius;
            var documentUnit = Utils.GetLinkedDocumentUnit();
            // Units are recorded only when a linked document unit exists; otherwise Units stays
            // unset.
            if (!string.IsNullOrEmpty(documentUnit)) {
                Units = new ObjectUnits();
                Units["origin"] = documentUnit;
                Units["radius"] = documentUnit;
            }
        }

        public void ApplyUnits() {
            var documentUnit = Utils.GetLinkedDocumentUnit();
            // Without a document unit nothing is converted; Units must be set past this point.
            if (string.IsNullOrEmpty(documentUnit)) {
                return;
            }
            string elementUnit = Units["origin"];
            // Unlike the other converters, the unit is converted even when it already equals the
            // document unit.
            if (!string.IsNullOrEmpty(elementUnit)) {
                Origin = EvnolioSDK.Units.Convert(elementUnit, documentUnit, Origin).ToList();
            }
            elementUnit = Units["radius"];
            if (!string.IsNullOrEmpty(elementUnit)) {
                // E.g. radius 2 in feet becomes 0.6096 in meters.
                Radius = EvnolioSDK.Units.Convert(elementUnit, documentUnit, Radius);
            }
        }
    }
}
