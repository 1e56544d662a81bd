/*
 * Converts a polysurface whose faces are all untrimmed to and from its list of surfaces,
 * rebuilding it by joining them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.DesignScript.Geometry;

namespace Evnolio.Dynamo.Converters.Primitives.Sheets
{
    public class EvnolioPolySurface : Serialization.IConverter<PolySurface>
    {
        [Evnolio.Serialization.JsonProperty("id", true)]
        public string Id { get; set; }

        [Evnolio.Serialization.JsonProperty("surfaces", false)]
        public List<Surface> Surfaces { get; private set; }

        private const string primitive = "polysurface";
        [Evnolio.Serialization.JsonProperty("primitive", false)]
        public string Primitive => primitive;

        public static Boolean CanConvert(object data, Type objectType)
        {
            // A live polysurface qualifies only if none of its faces is trimmed; trimmed ones go
            // through EvnolioBrep.
            if (data is PolySurface polySurface)
                return !polySurface.Surfaces().Any(el => Utils.IsTrimmed(el));

            if (Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(PolySurface)))
                return true;

            return false;
        }

        /// <summary>
        /// Joining happens before the surfaces are disposed. After this call the Surfaces list
        /// holds disposed surfaces.
        /// </summary>
        public PolySurface GetEvnolioObject(object context = null)
        {
            var polySurface = PolySurface.ByJoinedSurfaces(this.Surfaces);
            this.Surfaces.ForEach(s => s.Dispose());

            if (!string.IsNullOrEmpty(this.Id))
                polySurface.Tags.AddTag("evnolioId", this.Id);

            return polySurface;
        }

        public void SetEvnolioObject(PolySurface polySurface, object context = null)
        {
            // Stores each face as a separate surface; no unit entry is recorded for them.
            this.Surfaces = polySurface.Surfaces().ToList();
        }
    }
}
