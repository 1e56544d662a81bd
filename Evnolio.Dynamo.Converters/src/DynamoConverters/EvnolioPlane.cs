/*
 * Converts between a Dynamo Plane and a JSON record of origin and normal. Assigning a Plane to
 * EvnolioObject copies both vectors and tags each with the linked document unit. Reading the
 * property rebuilds a plane from the origin and the normal. ApplyUnits converts both lists from
 * their recorded unit into the current document unit.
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
    /// Plane
    /// </summary>
    [EvnolioType("plane", new [] { typeof(Plane) })]
    public class EvnolioPlane : IEvnolioConverter
    {
        #region Properties

        /// <summary>
        /// Primitive type
        /// </summary>
        [JsonProperty("primitive")]
        public string Primitive => "plane";

        /// <summary>
        /// Origin Point
        /// </summary>
        [JsonProperty("origin")]
        public List<double> Origin { get; set; }

        /// <summary>
        /// Plane normal
        /// </summary>
        [JsonProperty("normal")]
        public List<double> Normal { get; set; }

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
                // Origin and Normal are each read by index and must hold at least three values.
                var orientation = Point.ByCoordinates(Origin[0], Origin[1], Origin[2]);
                var axis = Vector.ByCoordinates(Normal[0], Normal[1], Normal[2]);

                // Only the origin and the normal are kept, so the rebuilt plane's in-plane X and Y
                // axes come from ByOriginNormal, not from the plane that was stored.
                var plane = Plane.ByOriginNormal(orientation, axis);

                return plane;
            }

            set
            {
                // A value that is not a Plane is ignored.
                var plane = value as Plane;
                if (plane != null)
                {
                    Origin = new List<double> { plane.Origin.X, plane.Origin.Y, plane.Origin.Z };
                    // The normal is copied component by component, as the plane reports it.
                    Normal = new List<double> { plane.Normal.X, plane.Normal.Y, plane.Normal.Z };

                    var unit = string.Empty;
                    try
                    {
                        unit = RevitHelper.GetLinkedDocumentUnit();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error<Exception>(ex);
                    }

                    // Both origin and normal are tagged, so ApplyUnits also passes the normal's
                    // components through Convert.
                    if (!string.IsNullOrEmpty(unit))
                    {
                        Units = new Dictionary<string, string>();
                        Units.Add("origin", unit);
                        Units.Add("normal", unit);
                    }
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

            // Conversion is skipped if no current unit was read or no units map exists.
            if (string.IsNullOrEmpty(unit) || Units == null) return;

            var propertyUnit = string.Empty;
            // A missing key leaves propertyUnit null, and the matching list is then left
            // unchanged.
            Units.TryGetValue("origin", out propertyUnit);

            if (!string.IsNullOrEmpty(propertyUnit))
                Origin = SDK.Units.Convert(propertyUnit, unit, Origin);

            Units.TryGetValue("normal", out propertyUnit);

            if (!string.IsNullOrEmpty(propertyUnit))
                Normal = SDK.Units.Convert(propertyUnit, unit, Normal);
        }

        #endregion
    }
}
