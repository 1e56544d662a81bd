/*
 * Converts between a straight-segment polyline and a JSON list of vertices. It uses a degree-1
 * NurbsCurve as the Dynamo form. Assigning such a curve to EvnolioObject stores its control points
 * and tags them with the linked document unit. Reading the property rebuilds the degree-1 curve
 * from the stored points. ApplyUnits converts each stored point into the current document unit.
 */
using System;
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
    /// Evnolio polyline
    /// </summary>
    [EvnolioType("polyline", new Type[] { })]
    public class EvnolioPolyline : IEvnolioConverter
    {
        #region Properties

        /// <summary>
        /// Points definition of polyline
        /// </summary>
        [JsonProperty("points")]
        public List<List<double>> Points { get; private set; }

        /// <summary>
        /// Primitive type
        /// </summary>
        [JsonProperty("primitive")]
        public string Primitive => "polyline";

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
        public object EvnolioObject
        {
            get
            {
                // Each inner list is read as X, Y, Z and needs at least three values. The Select
                // is lazy, so the points are created when ByControlPoints enumerates them.
                var points = Points.Select(point => Point.ByCoordinates(point[0], point[1], point[2]));

                // create nurbs curve of degree 1 to preserve the same polyline
                return NurbsCurve.ByControlPoints(points, 1);
            }

            set
            {
                var nurb = value as NurbsCurve;
                // Only degree-1 NurbsCurves are accepted; other curves and other types leave
                // Points unchanged. Points has a private setter, so only this setter and
                // ApplyUnits replace it.
                if (nurb != null && nurb.Degree == 1)
                {
                    // For degree 1 the control points are the polyline's vertices, in order.
                    Points = nurb.ControlPoints().Select(point => new List<double> { point.X, point.Y, point.Z }).ToList();

                    var unit = string.Empty;
                    try
                    {
                        unit = RevitHelper.GetLinkedDocumentUnit();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error<Exception>(ex);
                    }

                    // One "points" key covers every vertex, since all of them share the unit.
                    if (!string.IsNullOrEmpty(unit))
                        Units = new Dictionary<string, string> { { "points", unit } };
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

        #region Private members

        // The setter and ApplyUnits log caught exceptions through this logger.
        private IEvnolioLogger Logger { get; } = LogHelper.GetLogger(Properties.Resources.DyLog);

        #endregion

        #region Public methods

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

            // Without a current unit or a units map, the points stay as stored.
            if (string.IsNullOrEmpty(unit) || Units == null) return;

            var propertyUnit = string.Empty;
            Units.TryGetValue("points", out propertyUnit);

            // Each vertex list is converted on its own, and the results replace Points in the same
            // order.
            if (!string.IsNullOrEmpty(propertyUnit))
                Points = Points.Select(controlPoint => SDK.Units.Convert(propertyUnit, unit, controlPoint)).ToList();
        }

        #endregion
    }
}
