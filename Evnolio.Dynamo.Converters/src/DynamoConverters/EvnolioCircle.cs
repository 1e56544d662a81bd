/*
 * Converts between a Dynamo Circle and a JSON record of centre, radius and an optional axis.
 * Assigning a Circle to EvnolioObject fills these values and tags origin and radius with the unit
 * read from the linked document. Reading the property rebuilds the circle in the plane through the
 * centre that is normal to the axis. ApplyUnits converts the tagged values from their recorded
 * unit into the current document unit.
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
    /// Circle
    /// </summary>
    [EvnolioType("circle", new [] { typeof(Circle) })]
    public class EvnolioCircle : IEvnolioConverter
    {
        #region Properties

        /// <summary>
        /// Origin Point
        /// </summary>
        [JsonProperty("origin")]
        public List<double> Origin { get; set; }

        /// <summary>
        /// Circle radius size
        /// </summary>
        [JsonProperty("radius")]
        public double Radius { get; set; }

        /// <summary>
        /// Axis of circle
        /// </summary>
        [JsonProperty("axis", NullValueHandling = NullValueHandling.Ignore)]
        [System.Xml.Serialization.XmlArray(IsNullable = true)]
        public double[] Axis { get; set; }

        /// <summary>
        /// Primitive type
        /// </summary>
        [JsonProperty("primitive")]
        public string Primitive => "circle";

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
                // Origin is read by index as X, Y, Z and must hold at least three values.
                var origin = Point.ByCoordinates(Origin[0], Origin[1], Origin[2]);

                // When no Axis was stored, the circle lies in a plane whose normal is world Z.
                var vector = Vector.ZAxis();
                if (Axis != null)
                    vector = Vector.ByCoordinates(Axis[0], Axis[1], Axis[2]);

                var plane = Plane.ByOriginNormal(origin, vector);

                // The circle is centred on the plane's origin, with Radius taken as stored.
                var circle = Circle.ByPlaneRadius(plane, Radius);

                return circle;
            }

            set
            {
                // A value that is not a Circle is ignored.
                var circle = value as Circle;
                if (circle != null)
                {
                    Origin = new List<double> { circle.CenterPoint.X, circle.CenterPoint.Y, circle.CenterPoint.Z };
                    Radius = circle.Radius;

                    // Axis is written only when the normal differs from +Z, so circles in the XY
                    // plane serialise without "axis" and reading falls back to Z. A normal of
                    // (0,0,-1) differs from +Z, so it is written.
                    if (!circle.Normal.Equals(Vector.ZAxis()))
                        Axis = new[] { circle.Normal.X, circle.Normal.Y, circle.Normal.Z };

                    var unit = string.Empty;
                    try
                    {
                        unit = RevitHelper.GetLinkedDocumentUnit();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error<Exception>(ex);
                    }

                    // Only origin and radius get a unit tag; Axis is a direction and has none.
                    if (!string.IsNullOrEmpty(unit))
                    {
                        Units = new Dictionary<string, string>();
                        Units.Add("origin", unit);
                        Units.Add("radius", unit);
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

            // Nothing is converted unless a current unit was read and a units map was recorded.
            if (string.IsNullOrEmpty(unit) || Units == null) return;

            var propertyUnit = string.Empty;
            // A missing key leaves propertyUnit null, so that value is skipped.
            Units.TryGetValue("origin", out propertyUnit);

            if (!string.IsNullOrEmpty(propertyUnit))
                Origin = SDK.Units.Convert(propertyUnit, unit, Origin);

            // Radius is a single double, so it goes through the scalar form of Convert rather than
            // the list form used for Origin.
            Units.TryGetValue("radius", out propertyUnit);

            if (!string.IsNullOrEmpty(propertyUnit))
                Radius = SDK.Units.Convert(propertyUnit, unit, Radius);
        }

        #endregion
    }
}
