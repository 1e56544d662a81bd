/*
 * Carries a Dynamo Vector as three coordinates plus a fixed primitive tag, an optional id and
 * per-property units, so it can be serialized and rebuilt. SetEvnolioObject copies X, Y, Z into
 * Coords and records the current document unit. ApplyUnits rescales Coords into the current
 * document unit when the recorded unit differs. GetEvnolioObject builds the Vector and tags it
 * with the id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.DesignScript.Geometry;

using System.Xml.Serialization;

using Evnolio.Serialization;

namespace Evnolio.Dynamo.Converters.Primitives
{

    public class EvnolioVector : IConverter<Vector>, IUnitfullClass
    {
        private const string primitive = "vector";

        [JsonProperty("coords", false)]
        public List<double> Coords { get; private set; }

        [JsonProperty("primitive", false)]
        public string Primitive { get { return primitive; } }

        [JsonProperty("id", true)]
        public string Id{ get; set; }

        [JsonProperty("units", true)]
        [XmlIgnore]
        public ObjectUnits Units{ get; set; }

        public static bool CanConvert(object data, Type objectType)
        {
            if (typeof(Vector) == objectType)
            {
                return true;
            }

            // Otherwise the data must be a dictionary whose primitive entry reads vector, and the
            // requested type must accept a Vector.
            return data.HasValue("primitive", primitive) && objectType.IsAssignableFrom(typeof(Vector));
        }

        public Vector GetEvnolioObject(object context = null)
        {
            // Only the first three coordinates are read.
            var vector = Vector.ByCoordinates(Coords[0], Coords[1], Coords[2]);
            if (!string.IsNullOrEmpty(Id))
            {
                vector.Tags.AddTag("evnolioId", Id);
            }
            return vector;
        }

        public void SetEvnolioObject(Vector vector, object context = null)
        {
            Coords = new List<double>() { vector.X, vector.Y, vector.Z };

            string unit = Utils.GetLinkedDocumentUnit();
            // Units is only assigned when a document unit is known, so the output may carry no
            // units.
            if (!string.IsNullOrEmpty(unit))
            {
                Units = new ObjectUnits();
                Units["coords"] = unit;
            }
        }

        public void ApplyUnits()
        {
            var targUnit = Utils.GetLinkedDocumentUnit();
            if (string.IsNullOrEmpty(targUnit))
                return;

            var fromUnit = Units["coords"];

            if (!string.IsNullOrEmpty(fromUnit) && fromUnit != targUnit)
            {
                Coords = SDK.Units.Convert(fromUnit, targUnit, Coords).ToList();
            }
        }
    }
}
