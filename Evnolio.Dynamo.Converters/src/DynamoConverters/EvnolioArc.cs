/*
 * Converts between a Dynamo Arc and a JSON record holding three points: start, a point halfway
 * along the arc, and end. Assigning an Arc to EvnolioObject fills the three coordinate lists and
 * tags them with the unit read from RevitHelper.GetLinkedDocumentUnit. Reading EvnolioObject
 * rebuilds the arc through those points. ApplyUnits uses the Units tags to run the stored
 * coordinates through SDK.Units.Convert into the currently read unit before the geometry is
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using Evnolio.Dynamo.Converters.Properties;
using Evnolio.SDK.Logger;
using Evnolio.SDK.Serialization;
using Newtonsoft.Json;

namespace Evnolio.Dynamo.Converters.DynamoConverters
{
    /// <summary>
    /// Evnolio arc
    /// </summary>
    [EvnolioType("arc", new[] { typeof(Arc) })]
    public class EvnolioArc : IEvnolioConverter
    {
        #region Properties

        /// <summary>
        /// Start point of arc
        /// </summary>
        [JsonProperty("start")]
        public List<double> Start { get; set; }

        /// <summary>
        /// Middle point of circumference
        /// </summary>
        [JsonProperty("middle")]
        public List<double> Middle { get; set; }

        /// <summary>
        /// End point of arc
        /// </summary>
        [JsonProperty("end")]
        public List<double> End { get; set; }

        /// <summary>
        /// Primitive type
        /// </summary>
        [JsonProperty("primitive")]
        public string Primitive => "arc";

        /// <summary>
        /// Units dictionary is a list of units assigned to parameters
        /// this object contains.
        /// </summary>
        [JsonProperty("units", NullValueHandling = NullValueHandling.Ignore)]
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<string, string> Units { get; set; }

        /// <summary>
        /// Geometry system object
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public object EvnolioObject
        {
            get
            {
                // Each list is read by index as X, Y, Z, so it must hold at least three values; a
                // null or shorter list throws here.
                var start = Point.ByCoordinates(Start[0], Start[1], Start[2]);
                var mid = Point.ByCoordinates(Middle[0], Middle[1], Middle[2]);
                var end = Point.ByCoordinates(End[0], End[1], End[2]);
              
                // Start and End alone leave two possible arcs; Middle lies on the arc, so it picks
                // which one is rebuilt.
                return Arc.ByThreePoints(start, mid, end);
            }

            set
            {
                // A value that is not an Arc is ignored, and the properties keep their current
                // contents.
                var arc = value as Arc;
                if (arc != null)
                {
                    Start = new List<double> { arc.StartPoint.X, arc.StartPoint.Y, arc.StartPoint.Z };
                    // Middle is sampled at half the arc length. For example, a counterclockwise
                    // half circle of radius 1 from (1,0,0) to (-1,0,0) has length π, so the point
                    // at π/2 is (0,1,0).
                    Middle = new List<double> { arc.PointAtDistance(arc.Length / 2).X, arc.PointAtDistance(arc.Length / 2).Y, arc.PointAtDistance(arc.Length / 2).Z };
                    End = new List<double> { arc.EndPoint.X, arc.EndPoint.Y, arc.EndPoint.Z };

                    var unit = string.Empty;
                    // If reading the document unit fails, the error is logged and the coordinates
                    // are still stored; only the units tag is missing.
                    try
                    {
                        unit = RevitHelper.GetLinkedDocumentUnit();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error<Exception>(ex);
                    }

                    // Units stays null when no unit is found, and the JSON null-ignore setting
                    // then leaves "units" out of the output.
                    if (!string.IsNullOrEmpty(unit))
                    {
                        Units = new Dictionary<string, string>();
                        Units.Add("start", unit);
                        Units.Add("middle", unit);
                        Units.Add("end", unit);
                    }
                }
            }
        }

        /// <summary>
        /// Serialization object
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public object SerializationObject
        {
            // Serialization uses this object directly, and any assigned value is discarded.
            get => this;
            set { }
        }

        #endregion

        #region Private members

        // The logger is named from the DyLog resource; the setter and ApplyUnits send caught
        // exceptions to it.
        private IEvnolioLogger Logger { get; } = LogHelper.GetLogger(Properties.Resources.DyLog);

        #endregion

        #region Public members

        /// <summary>
        /// Apply new units on primitive object
        /// </summary>
        public void ApplyUnits()
        {
            var unit = string.Empty;
            try
            {
                unit = RevitHelper.GetLinkedDocumentUnit();
            }
            catch (Exception ex)
            {
                Logger.Error<Exception>(ex);
            }

            // Conversion needs both a current unit and a recorded units map; without either, the
            // coordinates stay as stored.
            if (string.IsNullOrEmpty(unit) || Units == null) return;

            var propertyUnit = string.Empty;
            // When a key is absent, TryGetValue sets propertyUnit to null, so that list is
            // skipped. Each lookup overwrites the variable, so one key's unit never carries over
            // to the next.
            Units.TryGetValue("start", out propertyUnit);

            if (!string.IsNullOrEmpty(propertyUnit))
                Start = SDK.Units.Convert(propertyUnit, unit, Start);

            Units.TryGetValue("middle", out propertyUnit);

            if (!string.IsNullOrEmpty(propertyUnit))
                Middle = SDK.Units.Convert(propertyUnit, unit, Middle);

            Units.TryGetValue("end", out propertyUnit);

            if (!string.IsNullOrEmpty(propertyUnit))
                End = SDK.Units.Convert(propertyUnit, unit, End);
        }

        #endregion
    }
}
