/*
 * Converts between a Dynamo Cuboid and a JSON "block" record of centre, three side lengths and
 * optional axis and reference directions. Assigning a Cuboid to EvnolioObject stores its centroid,
 * width, length and height. It writes direction arrays only where the box's local axes differ from
 * world X and Z, and it tags the centre and the lengths with the linked document unit. Reading the
 * property builds a coordinate system from these values and creates the box in it. ApplyUnits
 * converts the tagged lists into the current document unit.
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
    /// Representation of Evnolio Cuboid
    /// </summary>
    [EvnolioType("block", new[] { typeof(Cuboid) })]
    public class EvnolioCuboid : IEvnolioConverter
    {
        #region Properties

        /// <summary>
        /// Origin point of Cuboid
        /// </summary>
        [JsonProperty("origin")]
        public List<double> Origin { get; set; }

        /// <summary>
        /// Cuboid dimensions
        /// </summary>
        [JsonProperty("dimensions")]
        public List<double> Dimensions { get; set; }

        /// <summary>
        /// Cuboid axis
        /// </summary>
        [System.Xml.Serialization.XmlArray(IsNullable = true)]
        [JsonProperty("axis", NullValueHandling = NullValueHandling.Ignore)]
        public double[] Axis { get; set; }

        /// <summary>
        /// Cuboid reference
        /// </summary>
        [System.Xml.Serialization.XmlArray(IsNullable = true)]
        [JsonProperty("reference", NullValueHandling = NullValueHandling.Ignore)]
        public double[] Reference { get; set; }

        /// <summary>
        /// Primitive type
        /// </summary>
        [JsonProperty("primitive")]
        public string Primitive => "block";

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
                // Reference is the box's local X direction; it defaults to world X when absent.
                var xVector = Vector.XAxis();
                if (Reference != null)
                    xVector = Vector.ByCoordinates(Reference[0], Reference[1], Reference[2]);

                var axis = Vector.ZAxis();
                if (Axis != null)
                    axis = Vector.ByCoordinates(Axis[0], Axis[1], Axis[2]);

                // Local Y is Axis × Reference. With the defaults, (0,0,1) × (1,0,0) gives (0,1,0),
                // the world-aligned frame. With a Reference of (0,1,0), (0,0,1) × (0,1,0) gives
                // (-1,0,0).
                var yVector = axis.Cross(xVector);
                var origin = Point.ByCoordinates(Origin[0], Origin[1], Origin[2]);
                // The frame sits at the stored Origin, which the setter fills from the box
                // centroid, not from a corner.
                var plane = Plane.ByOriginXAxisYAxis(origin, xVector, yVector);

                var minPoint = Point.ByCoordinates(origin.X - Dimensions[0] / 2, origin.Y - Dimensions[1] / 2, origin.Z - Dimensions[2] / 2);
                var maxPoint = Point.ByCoordinates(origin.X + Dimensions[0] / 2, origin.Y + Dimensions[1] / 2, origin.Z + Dimensions[2] / 2);

                // Dimensions are passed as width, length and height, in the order the setter
                // writes them, so that list order must be kept on both sides.
                var box = Cuboid.ByLengths(CoordinateSystem.ByPlane(plane), Dimensions[0], Dimensions[1], Dimensions[2]);

                return box;
            }

            set
            {
                // A value that is not a Cuboid is ignored.
                var box = value as Cuboid;
                if (box != null)
                {
                    Origin = new List<double> { box.Centroid().X, box.Centroid().Y, box.Centroid().Z };
                    // The order is Width, Length, Height; the getter reads indices 0, 1 and 2 in
                    // the same sequence.
                    Dimensions = new List<double> { box.Width, box.Length, box.Height };

                    var coords = box.ContextCoordinateSystem;
                    // A direction is written only when it differs from the world axis. A box
                    // aligned with the world therefore serialises without "reference" or "axis",
                    // and the getter supplies the defaults.
                    if (!coords.XAxis.Equals(Vector.XAxis()))
                        Reference = new[] { coords.XAxis.X, coords.XAxis.Y, coords.XAxis.Z };

                    if (!coords.ZAxis.Equals(Vector.ZAxis()))
                        Axis = new[] { coords.ZAxis.X, coords.ZAxis.Y, coords.ZAxis.Z };

                    var unit = string.Empty;
                    try
                    {
                        unit = RevitHelper.GetLinkedDocumentUnit();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error<Exception>(ex);
                    }

                    // Only dimensions and origin are tagged with a unit; the direction arrays are
                    // not.
                    if (!string.IsNullOrEmpty(unit))
                    {
                        Units = new Dictionary<string, string>();
                        Units.Add("dimensions", unit);
                        Units.Add("origin", unit);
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

            // Without a current unit or a recorded units map, the lists stay as stored.
            if (string.IsNullOrEmpty(unit) || Units == null) return;

            var propertyUnit = string.Empty;
            // An absent key leaves propertyUnit null, so that list is skipped; each lookup
            // overwrites the variable.
            Units.TryGetValue("dimensions", out propertyUnit);

            if (!string.IsNullOrEmpty(propertyUnit))
                Dimensions = SDK.Units.Convert(propertyUnit, unit, Dimensions);

            Units.TryGetValue("origin", out propertyUnit);

            if (!string.IsNullOrEmpty(propertyUnit))
                Origin = SDK.Units.Convert(propertyUnit, unit, Origin);
        }

        #endregion
    }
}
