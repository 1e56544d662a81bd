/*
 * Holds the geometry array and optional curve that RevitElement merges into one result.
 */
using Evnolio.Serialization;
namespace Evnolio.Dynamo.Converters {
    public class RevitGeometryParameters {
        [JsonProperty("geometry", false)]
        public object[] Geometry { get; set; }

        [JsonProperty("curve", false)]
        public object Curve { get; set; }
    }
}
