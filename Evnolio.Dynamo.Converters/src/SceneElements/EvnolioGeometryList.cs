/*
 * Represents a geometryList scene record whose entities are produced when an instance refers to it
 * by id; it never reports itself as top level. GetEntryElements returns the stored entities
 * unchanged unless it gets a parent transform that differs from identity.
 */
using System;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Evnolio.Serialization;

namespace Evnolio.Dynamo.Converters.SceneElements {
    public class EvnolioGeometryList : IConverter<object>, IUnitfullClass, ISceneElement {
        private const string primitive = "geometryList";
        /// <summary>
        /// Shared identity, so the parent matrix can be compared without building a new system on
        /// each call.
        /// </summary>
        private static readonly CoordinateSystem identity = CoordinateSystem.Identity();

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("units", false)]
        public ObjectUnits Units { get; set; }

        [JsonProperty("entities", false)]
        public object[] Entities { get; set; }

        public bool IsTopLevel(Object[] data) {
            return false;
        }

        public static bool CanConvert(object data, Type objectType) {
            return Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(object));
        }

        /// <summary>
        /// In the transformed branch, OfType keeps only DesignScriptEntity items and drops
        /// everything else. The Select is deferred, so the transforms run only when the caller
        /// enumerates the result.
        /// </summary>
        public object GetEntryElements(Object[] data, CoordinateSystem parentMatrix = null) {
            if (parentMatrix != null && !parentMatrix.IsEqualTo(identity)) {
                return Entities.OfType<DesignScriptEntity>().Select(el => {
                    return Utils.Transform(el, parentMatrix);
                });
            }
            return Entities;
        }

        public object GetEvnolioObject(object context = null) {
            return this;
        }

        public void SetEvnolioObject(object data, object context = null) {
            throw new NotImplementedException();
        }

        public void ApplyUnits() {
        }
    }
}
