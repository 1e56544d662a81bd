/*
 * Represents an instance scene node that places one referenced entity with its own matrix.
 * GetEntryElements combines that matrix with any parent transform. It then searches for the
 * target, first among geometry tagged with a matching evnolioId and then among geometry lists with
 * the same id. It returns the transformed geometry, the list's entry elements, or null when
 * nothing matches. Top-level detection and unit conversion follow the same rules as in groups.
 */
using System;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Evnolio.Serialization;

namespace Evnolio.Dynamo.Converters.SceneElements {

    public class EvnolioInstance : IConverter<object>, IUnitfullClass, ISceneElement {
        private const string primitive = "instance";
        /// <summary>
        /// Shared identity, so each lookup can be compared without building a new system.
        /// </summary>
        private static readonly CoordinateSystem identity = CoordinateSystem.Identity();
        /// <summary>
        /// Set after the first conversion, so repeated ApplyUnits calls leave Matrix unchanged.
        /// </summary>
        private bool unitsApplied = false;

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("matrix", false)]
        public double[] Matrix { get; set; }
        [JsonProperty("units", false)]
        public ObjectUnits Units { get; set; }

        [JsonProperty("entity", false)]
        public string EntityId { get; set; }

        public static bool CanConvert(object data, Type objectType) {
            return Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(object));
        }

        public bool IsTopLevel(Object[] data) {
            // Top level when no group in the data lists this instance as a child; a group without
            // a children list lists none.
            return !data.OfType<EvnolioGroup>().Any(el => el.Children != null && el.Children.Contains(Id));
        }

        public object GetEntryElements(Object[] data, CoordinateSystem parentMatrix = null) {
            // Matrix must be set. With a parent, the two are combined so that an instance inside
            // nested groups gets the transforms of all its ancestors.
            var currentMatrix = CoordinateSystem.ByMatrix(Matrix);
            if (parentMatrix != null) {
                currentMatrix = parentMatrix.PostMultiplyBy(currentMatrix);
            }
            // Finds the referenced geometry by the evnolioId tag that the primitive converters add on
            // import.
            var entity = data.OfType<DesignScriptEntity>().FirstOrDefault(e => {
                                                // Comparing through ToString lets the tag hold any
                                                // object; if several entities share the id, the
                                                // first in data wins.
                                                var id = e.Tags.LookupTag("evnolioId");
                                                return id != null && id.ToString() == EntityId;
                                            });
            if (entity != null) {
                // When the combined matrix equals identity, the entity is returned as is, without
                // calling Transform.
                if (!currentMatrix.IsEqualTo(identity)) {
                    return  Utils.Transform(entity, currentMatrix);
                }
                return entity;
            }
            // It is geometry list
            var geometryList = data.OfType<EvnolioGeometryList>().FirstOrDefault(el => el.Id == EntityId);
            // The geometry list receives the combined matrix, so its entities get the full
            // accumulated transform.
            if (geometryList != null) {
                return geometryList.GetEntryElements(data, currentMatrix);
            }
            
            // Reached when EntityId matches neither tagged geometry nor a geometry list.
            return null;
        }

        public object GetEvnolioObject(object context = null) {
            return this;
        }

        public void SetEvnolioObject(object data, object context = null) {
            throw new NotImplementedException();
        }
        
        public void ApplyUnits() {
            if (unitsApplied || Units == null || string.IsNullOrEmpty(Utils.GetLinkedDocumentUnit())) return;
            // Entries 3, 7 and 11 are converted using the units stored under those indices; the
            // other entries are left as they are.
            Matrix[3] = Utils.ConvertToDocumentUnits(Matrix[3], Units.GetChildUnits("matrix")["3"]);
            Matrix[7] = Utils.ConvertToDocumentUnits(Matrix[7], Units.GetChildUnits("matrix")["7"]);
            Matrix[11] = Utils.ConvertToDocumentUnits(Matrix[11], Units.GetChildUnits("matrix")["11"]);
            unitsApplied = true;
        }
    }
}
