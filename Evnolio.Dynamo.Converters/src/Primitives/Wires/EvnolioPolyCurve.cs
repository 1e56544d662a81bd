using System;

using Autodesk.DesignScript.Geometry;

namespace Evnolio.Dynamo.Converters.Primitives.Wires
{
    /// <summary>
    /// Serializes a polycurve as its member curves, in order, with no unit information.
    /// </summary>
    public class EvnolioPolyCurve : Serialization.IConverter<PolyCurve>
    {
        [Evnolio.Serialization.JsonProperty("id", true)]
        public string Id { get; set; }

        /// <summary>
        /// The first letter of this name is not a Latin C, so code referring to it must use the
        /// same identifier.
        /// </summary>
        [Evnolio.Serialization.JsonProperty("curves", false)]
        public Curve[] Сurves { get; private set; }

        private const string primitive = "polycurve";
        [Evnolio.Serialization.JsonProperty("primitive", false)]
        public string Primitive => primitive;

        public static Boolean CanConvert(object data, Type objectType)
        {
            if (objectType == typeof(PolyCurve))
                return true;

            if (Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(PolyCurve)))
                return true;

            return false;
        }

        public PolyCurve GetEvnolioObject(object context = null)
        {
            var curve = PolyCurve.ByJoinedCurves(this.Сurves);
            // Member curves are disposed once joined, so a second call would work on disposed
            // curves.
            this.Сurves.ForEach(c => c.Dispose());

            if (!string.IsNullOrEmpty(this.Id))
                curve.Tags.AddTag("evnolioId", this.Id);

            return curve;
        }

        public void SetEvnolioObject(PolyCurve polyCurve, object context = null) {
            this.Сurves = polyCurve.Curves();
        }
    }
}
