using System.Linq;
using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using Evnolio.Dynamo.Converters.Properties;
using Evnolio.SDK.Logger;
using Evnolio.SDK.Serialization;
using Newtonsoft.Json;

namespace Evnolio.Dynamo.Converters.DynamoConverters
{
    /// <summary>
    /// Evnolio polycurve
    /// </summary>
    [EvnolioType("polycurve", new[] { typeof(PolyCurve), typeof(Polygon) })]
    public class EvnolioPolyCurve : IEvnolioConverter
    {
        #region Properties

        /// <summary>
        /// List of curves
        /// </summary>
        [JsonProperty("curves")]
        public EvnolioCurve[] curves { get; set; }

        /// <summary>
        /// Primitive type
        /// </summary>
        [JsonProperty("primitive")]
        public string Primitive => "polycurve";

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
        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public object EvnolioObject
        {
            get
            {
                var curveList = new List<Curve>();

                // Each child curve is rebuilt through its own converter; a child that does not
                // come back as a Curve adds null to the list.
                foreach(var crv in curves)
                {
                    curveList.Add(crv.EvnolioObject as Curve);
                }

                // The curves are joined in their stored order, so the segments must follow on from
                // one another end to end.
                return PolyCurve.ByJoinedCurves(curveList.ToList());
            }

            set
            {
                // A Polygon is registered for this type as well, and it passes this cast only if
                // it is a PolyCurve.
                var polyCurve = value as PolyCurve;
                if (polyCurve != null)
                {
                    // Each segment is serialised by its own EvnolioCurve, in order, and no units tag
                    // is written at this level.
                    var evnolioCurves = polyCurve.Curves();

                    var evnolioTypedCurves = new List<EvnolioCurve>();

                    foreach(var crv in evnolioCurves)
                    {
                        var fluxtype = new EvnolioCurve();
                        fluxtype.EvnolioObject = crv;
                        evnolioTypedCurves.Add(fluxtype);
                    }

                    // The array order keeps the segment order, which the getter relies on when
                    // joining the curves.
                    curves = evnolioTypedCurves.ToArray();
                }
            }
        }

        /// <summary>
        /// Serialization object
        /// </summary>
        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public object SerializationObject
        {
            get => this;
            set { }
        }

        #endregion

        /// <summary>
        /// Apply new units on primitive object
        /// </summary>
        public void ApplyUnits()
        {
        }
    }
}
