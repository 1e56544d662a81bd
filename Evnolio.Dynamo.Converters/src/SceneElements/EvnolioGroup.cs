/*
 * Represents a group node in a scene tree: groups name their children by id, and a group or
 * instance that no group lists is top level. GetEntryElements walks down the tree. It combines
 * this group's matrix with the parent's and asks each child scene element for its own entry
 * elements, so the result is a nested list. ApplyUnits converts selected matrix entries to
 * document units at most once.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Evnolio.Serialization;
using System;

namespace Evnolio.Dynamo.Converters.SceneElements {

    public class EvnolioGroup : IConverter<object>, IUnitfullClass, ISceneElement {
        private const string primitive = "group";
        private bool unitsApplied = false;

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("matrix", false)]
        public double[] Matrix { get; set; }

        [JsonProperty("units", false)]
        public ObjectUnits Units { get; set; }

        [JsonProperty("children", false)]
        public List<string> Children { get; set; }

        public static bool CanConvert(object data, Type objectType) {
            return Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(object));
        }

        public bool IsTopLevel(Object[] data) {
            // Top level when no group in the data lists this id among its children; a group
            // without a children list lists none.
            return !data.OfType<EvnolioGroup>().Any(el => el.Children != null && el.Children.Contains(Id));
        }

        public object GetEntryElements(Object[] data, CoordinateSystem parentMatrix = null) {
            // Matrix must be set. A parent transform is combined with this group's matrix through
            // PostMultiplyBy, so nested groups carry the transforms of all their ancestors.
            CoordinateSystem currentMatrix = CoordinateSystem.ByMatrix(Matrix);
            if (parentMatrix != null) {
                currentMatrix = parentMatrix.PostMultiplyBy(currentMatrix);
            }
            // Children are produced in the order of data, not the order of Children. An id missing
            // from data contributes nothing, and each element in data whose id is listed appears
            // once, however many times Children lists it.
            return data.OfType<ISceneElement>().Where(el => IsParentFor(el.Id)).
                Select(el => el.GetEntryElements(data, currentMatrix)).ToList();
        }

        private bool IsParentFor(string elementId) {
            return Children != null && Children.Contains(elementId);
        }
        
        public object GetEvnolioObject(object context = null) {
            return this;
        }

        public void SetEvnolioObject(object data, object context = null) {
            throw new NotImplementedException();
        }

        public void ApplyUnits() {
            // The flag stops a second call from converting again. Only entries 3, 7 and 11 change,
            // each using the unit stored under its index in the matrix child units.
            if (unitsApplied || Units == null || string.IsNullOrEmpty(Utils.GetLinkedDocumentUnit())) return;
            Matrix[3] = Utils.ConvertToDocumentUnits(Matrix[3], Units.GetChildUnits("matrix")["3"]);
            Matrix[7] = Utils.ConvertToDocumentUnits(Matrix[7], Units.GetChildUnits("matrix")["7"]);
            Matrix[11] = Utils.ConvertToDocumentUnits(Matrix[11], Units.GetChildUnits("matrix")["11"]);
            unitsApplied = true;
        }
    }
}
