/*
 * Converts between a Dynamo Line and a serializable record of start and end coordinate lists.
 * SetEvnolioObject copies both endpoints and tags each one with the linked document unit.
 * ApplyUnits converts start and end separately into the current document unit, and
 * GetEvnolioObject rebuilds the Line from two temporary points and tags it with the id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.DesignScript.Geometry;
using Evnolio.SDK;
using Evnolio.Serialization;
using System.Xml.Serialization;

namespace Evnolio.Dynamo.Converters.Primitives.Wires
{
    public class EvnolioLine : IConverter<Line>, IUnitfullClass
    {
        const string primitive = "line";

        [JsonProperty("id", true)]
        public string Id { get; set; }

        [JsonProperty("primitive", false)]
        public string Primitive { get { return primitive; } }

        [JsonProperty("start", false)]
        public List<double> Start { get; private set; }
        [JsonProperty("end", false)]
        public List<double> End { get; private set; }

        [XmlIgnore]
        [JsonProperty("units", true)]
        public ObjectUnits Units { get; set; }

        /// <summary>
        /// An exact Line target always matches; other data needs primitive "line" and a target type
        /// that accepts a Line.
        /// </summary>
        public static bool CanConvert(object data, Type objectType)
        {
            if (typeof(Line) == objectType)
            {
                return true;
            }

            return Utils.HasValue(data, "primitive", primitive)
                    && objectType.IsAssignableFrom(typeof(Line));
        }

        public Line GetEvnolioObject(object context = null)
        {
            Point start = Point.ByCoordinates(Start[0], Start[1], Start[2]);
            Point end = Point.ByCoordinates(End[0], End[1], End[2]);

            Line line = Line.ByStartPointEndPoint(start, end);
            // The endpoint points are only needed to build the line, so they are disposed right
            // after.
            start.Dispose();
            end.Dispose();

            if (!string.IsNullOrEmpty(Id))
            {
                line.Tags.AddTag("evnolioId", Id);
            }

            return line;
        }

        public void SetEvnolioObject(Line line, object context = null)
        {
            Start = new List<double> { line.StartPoint.X, line.StartPoint.Y, line.StartPoint.Z };
            End = new List<double> { line.EndPoint.X, line.EndPoint.Y, line.EndPoint.Z };

            // An empty linked document unit leaves Units unset.
            string unit = Utils.GetLinkedDocumentUnit();
            if(!string.IsNullOrEmpty(unit))
            {
                Units = new ObjectUnits();
                Units["start"] = unit;
                Units["end"] = unit;
            }
        }

        public void ApplyUnits()
        {
            string sceneUnit = Utils.GetLinkedDocumentUnit();
            if(string.IsNullOrEmpty(sceneUnit))
            {
                return;
            }

            // Each endpoint has its own unit key, so one can be converted while the other already
            // matches the scene unit or has no unit.
            string propertyUnit = Units["start"];
            if (!string.IsNullOrEmpty(propertyUnit) && propertyUnit != sceneUnit)
            {
                Start = Evnolio.SDK.Units.Convert(propertyUnit, sceneUnit, Start).ToList();
            }

            propertyUnit = Units["end"];
            if (!string.IsNullOrEmpty(propertyUnit) && propertyUnit != sceneUnit)
            {
                End = Evnolio.SDK.Units.Convert(propertyUnit, sceneUnit, End).ToList();
            }
        }
    }
}
