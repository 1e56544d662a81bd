using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Autodesk.DesignScript.Geometry;
using Evnolio.Serialization;
using System.Linq;
using EvnolioSDK = Evnolio.SDK;

namespace Evnolio.Dynamo.Converters.Primitives.Wires {

    /// <summary>
    /// Converts a Dynamo <see cref="Arc"/> object into a Evnolio arc object and vice versa.
    /// </summary>
    public class EvnolioArc : IConverter<Arc>, IUnitfullClass {
        /// <summary>
        /// Value written to and matched against the "primitive" field.
        /// </summary>
        private const string primitive = "arc";

        /// <summary>
        /// The optional Id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { set; get; }

        /// <summary>
        /// The start point of the arc.
        /// </summary>
        [JsonProperty("start", false)]
        public List<double> Start { get; private set; }

        /// <summary>
        /// The middle point of the arc.
        /// </summary>
        [JsonProperty("middle", false)]
        public List<double> Middle { get; private set; }

        /// <summary>
        /// The end point of the arc.
        /// </summary>
        [JsonProperty("end", false)]
        public List<double> End { get; private set; }

        /// <summary>
        /// String "arc".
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
        /// Checks if the passed data can be converted to <see cref="EvnolioArc"/>.
        /// </summary>
        /// <param name="data"> An object from Newtonsoft.Json.Linq deserialization.
        /// It could be: null, string, true, false, integer, double, datetime, <see cref="JObject"/>, <see cref="JArray"/>. </param>
        /// <param name="objectType">Type of the object which should be deserialized from passed data.</param>
        /// <returns>true if the data is an arc representation otherwise false.</returns>
        public static bool CanConvert(object data, Type objectType) {
            // Exporting a Dynamo Arc is accepted without looking at the data.
            if (typeof(Arc) == objectType) {
                return true;
            }
            return Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(Arc));
        }
        /// <summary>
        /// Creates a Dynamo <see cref="Arc"/> object from <see cref="EvnolioArc"/> instance.
        /// </summary>
        /// <param name="context"></param>
        /// <returns>A Dynamo <see cref="Arc"/> object</returns>
        public Arc GetEvnolioObject(object context = null) {
            var start = Point.ByCoordinates(Start[0], Start[1], Start[2]);
            var middle = Point.ByCoordinates(Middle[0], Middle[1], Middle[2]);
            var end = Point.ByCoordinates(End[0], End[1], End[2]);
            // Three points fix one arc; collinear or repeated points cannot define one.
            var arc = Arc.ByThreePoints(start, middle, end);
            // The points are only needed to build the arc and are released right after.
            start.Dispose();
            middle.Dispose();
            end.Dispose();
            // Tagging lets an instance find this arc by its id.
            if (!string.IsNullOrEmpty(Id)) {
                arc.Tags.AddTag("evnolioId", Id);
            }
            return arc;
        }

        /// <summary>
        /// Reinitializes the fields of <see cref="EvnolioArc"/> instance.
        /// </summary>
        /// <param name="arc"></param>
        /// <param name="context"></param>
        public void SetEvnolioObject(Arc arc, object context = null) {
            // The middle point is what lets the arc be rebuilt from three points on import.
            Middle = Utils.GetMiddlePoint(arc);
            Start = new List<double> { arc.StartPoint.X, arc.StartPoint.Y, arc.StartPoint.Z };
            End = new List<double> { arc.EndPoint.X, arc.EndPoint.Y, arc.EndPoint.Z };
            var documentUnit = Utils.GetLinkedDocumentUnit();
            // Units are recorded only when a linked document unit exists; otherwise Units stays
            // unset.
            if (!string.IsNullOrEmpty(documentUnit)) {
                Units = new ObjectUnits();
                Units["start"] = documentUnit;
                Units["middle"] = documentUnit;
                Units["end"] = documentUnit;
            }

        }
        /// <summary>
        /// Converts each point from its own unit to the document unit.
        /// </summary>
        public void ApplyUnits() {
            var documentUnit = Utils.GetLinkedDocumentUnit();
            // Without a document unit nothing is converted; Units must be set past this point.
            if (string.IsNullOrEmpty(documentUnit)) {
                return;
            }
            string elementUnit = Units["start"];
            // Points with no unit or already in the document unit are kept unchanged; all three
            // must convert alike or the arc changes shape.
            if (!string.IsNullOrEmpty(elementUnit) && elementUnit != documentUnit) {
                Start = EvnolioSDK.Units.Convert(elementUnit, documentUnit, Start).ToList();
            }
            elementUnit = Units["middle"];
            if (!string.IsNullOrEmpty(elementUnit)&& elementUnit != documentUnit) {
                Middle = EvnolioSDK.Units.Convert(elementUnit, documentUnit, Middle).ToList();
            }
            elementUnit = Units["end"];
            if (!string.IsNullOrEmpty(elementUnit) && elementUnit != documentUnit) {
                End = EvnolioSDK.Units.Convert(elementUnit, documentUnit, End).ToList();
            }
        }
    }
}
