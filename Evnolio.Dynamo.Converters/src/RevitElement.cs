/*
 * Turns a deserialized revitElement record into Dynamo output built from its geometry parameters;
 * the export direction throws.
 */
using System.Linq;
using System.Collections.Generic;
using Evnolio.Serialization;
using System;

namespace Evnolio.Dynamo.Converters {

    public class RevitElement : IConverter<object> {
        private const string primitive = "revitElement";

        [JsonProperty("primitive", false)]
        public string Primitive {
            get { return primitive; }
        }

        [JsonProperty("evnolioId")]
        public string Id { get; set; }

        [JsonProperty("geometryParameters", false)]
        public RevitGeometryParameters GeometryParameters { get; set; }

        /// <summary>
        /// IsAssignableFrom(typeof(object)) holds only when objectType is object itself, so this
        /// matches "revitElement" data requested as plain object.
        /// </summary>
        public static bool CanConvert(object data, Type objectType) {
            return Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(object));
        }

        /// <summary>
        /// GeometryParameters must be set. With a curve and a non-empty geometry array, this
        /// returns a new list of the geometry followed by the curve, so two solids plus a curve
        /// give three items. A curve alone comes back bare, and without a curve the geometry array
        /// is returned as is, even when it is null.
        /// </summary>
        public object GetEvnolioObject(object context = null) {
            if (GeometryParameters.Curve != null) {
                if (GeometryParameters.Geometry == null || !GeometryParameters.Geometry.Any()) {
                    return GeometryParameters.Curve;
                }
                List<object> result = GeometryParameters.Geometry.ToList();
                result.Add(GeometryParameters.Curve);
                return result;
            }
            return GeometryParameters.Geometry;
        }

        public void SetEvnolioObject(object data, object context = null) {
            throw new NotImplementedException("Revit elements can not be exported");
        }
    }
}
