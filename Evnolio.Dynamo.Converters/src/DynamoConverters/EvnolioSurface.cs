/*
 * Converts a Dynamo surface into a serializable form (degrees, knot vectors, an optional flat
 * weight list and nested control-point coordinates) and rebuilds a NurbsSurface from that form.
 * The EvnolioObject setter fills every serialized field from a Surface and records the current
 * Revit document length unit. The getter goes through Points and WeightsMas, which regroup the
 * stored lists into the grids ByControlPointsWeightsKnots takes. ControlPoints is stored V-major,
 * while Points and WeightsMas are U-major. ApplyUnits rescales ControlPoints to the document's
 * unit, and SerializationObject swaps in an EvnolioBrep when conversion changed the area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Evnolio.SDK.Serialization;
using Newtonsoft.Json;
using Evnolio.SDK.Logger;
using Evnolio.Dynamo.Converters.Properties;
using System.Xml.Serialization;

namespace Evnolio.Dynamo.Converters.DynamoConverters
{
    [EvnolioType("surface", typeof(Surface), typeof(NurbsSurface))]
    public class EvnolioSurface : IEvnolioConverter
    {
        IEvnolioLogger Logger = LogHelper.GetLogger(Resources.DyLog);

        /// <summary>
        /// Cached U-major grid built on the first read of Points; later reads return these same
        /// arrays even if ControlPoints has since been replaced.
        /// </summary>
        Autodesk.DesignScript.Geometry.Point[][] points;
        double[][] myWeights;
        /// <summary>
        /// Set by the EvnolioObject setter only when the NURBS form's area differs from the
        /// source's; a non-null value makes SerializationObject return a brep.
        /// </summary>
        Surface trimmedSurface;

        [JsonProperty("primitive")]
        public string Primitive
        {
            get
            {
                return "surface";
            }
        }

        [JsonProperty("uDegree")]
        public int UDegree { get; set; }

        [JsonProperty("vDegree")]
        public int VDegree { get; set; }

        [JsonProperty("uKnots")]
        public double[] UKnots { get; set; }

        [JsonProperty("vKnots")]
        public double[] VKnots { get; set; }

        [JsonProperty("weights",NullValueHandling=NullValueHandling.Ignore)]
        [XmlArray(IsNullable=true)]
        public double[] Weights { get; set; }

        /// <summary>
        /// Indexed [v][u][coordinate]: one list per V index, each holding NumControlPointsU points
        /// of three coordinates, as written by fillEvnolioControlPoints.
        /// </summary>
        [JsonProperty("controlPoints")]
        public List<List<List<double>>> ControlPoints { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public Autodesk.DesignScript.Geometry.Point[][] Points
        {
            get
            {
                if (this.points != null)
                    return this.points;

                // Transposes ControlPoints into [u][v]. Example: 2 V lists of 3 points give 3 rows
                // of 2 points, and Points[2][1] comes from ControlPoints[1][2].
                this.points = new Autodesk.DesignScript.Geometry.Point[ControlPoints[0].Count][];
                this.myWeights = new double[ControlPoints[0].Count][];

                int i = 0;
                for (int j = 0; j < ControlPoints[0].Count; j++)
                {
                    Autodesk.DesignScript.Geometry.Point[] row = new Autodesk.DesignScript.Geometry.Point[ControlPoints.Count];
                    double[] rowWeights = new double[ControlPoints.Count];

                    for (int k = 0; k < ControlPoints.Count; k++)
                    {
                        // i advances across whole rows, so Points[j][k] takes Weights[j *
                        // ControlPoints.Count + k]; with 2 points per row, Points[1][0] takes
                        // Weights[2].
                        rowWeights[k] = Weights == null ? 1 : this.Weights[i++];
                        row[k] = Autodesk.DesignScript.Geometry.Point.ByCoordinates(
                            ControlPoints[k][j][0],
                            ControlPoints[k][j][1],
                            ControlPoints[k][j][2]
                        );

                    }

                    this.points[j] = row;
                    this.myWeights[j] = rowWeights;
                }

                return this.points;
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public double[][] WeightsMas
        {
            get
            {
                // A null Weights means a non-rational surface: every control point weighs 1, in the
                // same U-major grid, so EvnolioObject always passes matching weights to
                // ByControlPointsWeightsKnots.
                if (Weights == null)
                {
                    return ControlPoints[0].Select(u => Enumerable.Repeat(1.0, ControlPoints.Count).ToArray()).ToArray();
                }
                
                // Rebuilt on each read with the same row-by-row indexing as Points, so Weights
                // needs at least U count times V count values.
                myWeights = new double[ControlPoints[0].Count][];
                
                int i = 0;
                for (int j = 0; j < ControlPoints[0].Count; j++)
                {
                    double[] rowWeights = new double[ControlPoints.Count];
                    
                    for (int k = 0; k < ControlPoints.Count; k++)
                    {
                        rowWeights[k] = Weights[i++];
                    }

                    myWeights[j] = rowWeights;
                }

                return myWeights;
            }
        }

        [XmlIgnore]
        [JsonProperty("units", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> Units
        {
            get;
            set;
        }

        [XmlIgnore]
        [JsonIgnore]
        public object EvnolioObject
        {
            get
            {
                NurbsSurface surface = NurbsSurface.ByControlPointsWeightsKnots(
                    Points,
                    WeightsMas,
                    UKnots,
                    VKnots,
                    UDegree,
                    VDegree
                );

                return surface;
            }

            set
            {
                // Values that are not a Surface are ignored, leaving every field as it was.
                Surface source = value as Surface;

                if (source != null)
                {
                    NurbsSurface surface = source.ToNurbsSurface();
                    // Any difference in area keeps the original surface so that
                    // SerializationObject can hand it to EvnolioBrep.
                    if (source.Area != surface.Area)
                    {
                        trimmedSurface = source;
                    }

                    this.UDegree = surface.DegreeU;
                    this.VDegree = surface.DegreeV;

                    this.UKnots = surface.UKnots();
                    this.VKnots = surface.VKnots();

                    fillEvnolioControlPoints(surface);

                    string revitDocUnit = String.Empty;
                    // A failed unit lookup is logged and leaves revitDocUnit empty, so Units is
                    // not assigned.
                    try
                    {
                        revitDocUnit = RevitHelper.GetLinkedDocumentUnit();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                    if (!String.IsNullOrEmpty(revitDocUnit))
                    {
                        Units = new Dictionary<string, string>();
                        // ControlPoints field name. Always have "controlPoints" value
                        Units.Add("controlPoints", revitDocUnit);
                    }
                }
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public object SerializationObject 
        {
            get
            {
                if (trimmedSurface != null)
                    return new EvnolioBrep { EvnolioObject = trimmedSurface } ;

                return this;
            }
            set { }
        }

        /// <summary>
        /// Rescales ControlPoints from the unit recorded in Units to the current document's unit.
        /// Nothing changes when the document unit can't be read, Units is null, or it has no
        /// controlPoints entry.
        /// </summary>
        public void ApplyUnits()
        {
            String revitDocUnit = String.Empty;
            try
            {
                revitDocUnit = RevitHelper.GetLinkedDocumentUnit();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            if (String.IsNullOrEmpty(revitDocUnit) || this.Units == null)
            {
                return;
            }
            String controlPointsUnit = String.Empty;

            // ControlPoints field name. Always have "controlPoints" value
            this.Units.TryGetValue("controlPoints", out controlPointsUnit);
            if (!String.IsNullOrEmpty(controlPointsUnit))
            {
                // Builds a new nested list in the same [v][u] layout and replaces ControlPoints
                // only after every point is converted.
                List<List<List<double>>> convertedControlPoints = new List<List<List<double>>>();
                foreach (List<List<double>> subList in ControlPoints)
                {
                    List<List<double>> convertedSubList = new List<List<double>>();
                    foreach (List<double> point in subList)
                    {
                        convertedSubList.Add(
                            Evnolio.SDK.Units.Convert(
                            controlPointsUnit, revitDocUnit, point));
                    }
                    convertedControlPoints.Add(convertedSubList);
                }
                ControlPoints = convertedControlPoints;
            }
        }

        private void fillEvnolioControlPoints(NurbsSurface surface) 
        {
            List<double> weights = new List<double>();
            ControlPoints = new List<List<List<double>>>();

            // Surfaces that are non-rational or report no weights store a null Weights, so JSON
            // omits it and readers fall back to weight 1.
            if (!surface.IsRational || surface.Weights() == null)
            {
                Weights = null;
            }
            else
            {
                // Inner arrays are appended in turn, giving the flat row-by-row order that Points
                // and WeightsMas read back.
                foreach (double[] weightSrc in surface.Weights())
                {
                    weights.AddRange(weightSrc);
                }

                Weights = weights.ToArray();
            }

            Point[][] controlPoints = surface.ControlPoints();

            for (int i = 0; i < surface.NumControlPointsV; i++)
            {
                ControlPoints.Add(new List<List<double>>());

                for (int j = 0; j < surface.NumControlPointsU; j++)
                {
                    // controlPoints is indexed [u][v]; reading [j][i] with i running over V
                    // transposes it into the V-major ControlPoints layout.
                    Autodesk.DesignScript.Geometry.Point point = controlPoints[j][i];
                    List<double> pointList = new List<double> { point.X, point.Y, point.Z };

                    this.ControlPoints[i].Add(pointList);
                }
            }
        }
    }
}
