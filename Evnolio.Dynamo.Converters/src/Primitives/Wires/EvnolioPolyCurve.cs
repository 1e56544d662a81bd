/*
 * Converts a polycurve to and from its member curves, rebuilding it by joining them; no unit entry
 * is kept.
 */
using System;

using Autodesk.DesignScript.Geometry;

namespace Evnolio.Dynamo.Converters.Primitives.Wires
{
    public class EvnolioPolyCurve : Serialization.IConverter<PolyCurve>
    {
        [Evnolio.Serialization.JsonProperty("id", true)]
        public string Id { get; set; }

        [Evnolio.Serialization.JsonProperty("curves", false)]
        public Curve[] Curves { get; private set; }

        private const string primitive = "polycurve";
        [Evnolio.Serialization.JsonProperty("primitive", false)]
        public string Primitive => primitive;

        public static Boolean CanConvert(object data, Type objectType)
        {
            // Matches only the exact PolyCurve type or a payload whose "primitive" value is
            // "polycurve".
            if (objectType == typeof(PolyCurve))
                return true;

            if (Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(PolyCurve)))
                return true;

            return false;
        }

        public PolyCurve GetEvnolioObject(object context = null)
        {
            // The member curves are disposed after joining, so the Curves array then holds
            // disposed objects.
            var curve = PolyCurve.ByJoinedCurves(this.Curves);
            this.Curves.ForEach(c => c.Dispose());

            if (!string.IsNullOrEmpty(this.Id))
                curve.Tags.AddTag("evnolioId", this.Id);

            return curve;
        }

        public void SetEvnolioObject(PolyCurve polyCurve, object context = null) {
            // Stores the member curves as returned by Curves(); they are joined again in
            // GetEvnolioObject.
            this.Curves = polyCurve.Curves();
        }
    }
}
