/*
 * Converts between a Dynamo Surface and a serializable NURBS description: degrees, knot vectors,
 * optional flattened weights and a grid of control point coordinates. SetEvnolioObject converts
 * any Surface to NURBS, copies its data, stores the grid with V as the outer index and tags the
 * control points with the document unit. ApplyUnits rescales the control points only.
 * GetEvnolioObject checks the knot counts against the grid, rebuilds the point and weight arrays
 * in the orientation the knots fit, creates the NurbsSurface and tags it with the id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Autodesk.DesignScript.Geometry;
using Evnolio.SDK;
using Evnolio.Serialization;

namespace Evnolio.Dynamo.Converters.Primitives.Sheets
{
    public class EvnolioSurface : IConverter<Surface>, IUnitfullClass
    {
        const string primitive = "surface";

        [JsonProperty("id", true)]
        public string Id { get; set; }

        [JsonProperty("primitive", false)]
        public string Primitive { get { return primitive; } }

        [JsonProperty("uDegree", false)]
        public int UDegree { get; private set; }

        [JsonProperty("vDegree", false)]
        public int VDegree { get; private set; }

        [JsonProperty("uKnots", false)]
        public double[] UKnots { get; private set; }

        [JsonProperty("vKnots", false)]
        public double[] VKnots { get; private set; }

        [JsonProperty("weights", true)]
        [XmlArray(IsNullable = true)]
        public double[] Weights { get; private set; }

        [JsonProperty("controlPoints", false)]

        public List<List<List<double>>> ControlPoints { get; private set; }

        [JsonProperty("units", true)]
        [XmlIgnore]
        public ObjectUnits Units { get; set; }

        /// <summary>
        /// PolySurface targets are refused first. Any Surface given as data converts only when it
        /// is untrimmed, whatever the target type; other data needs primitive "surface" and a
        /// target that accepts a Surface.
        /// </summary>
        public static bool CanConvert(object data, Type objectType)
        {
            if (objectType == typeof(PolySurface))
            {
                return false;
            }

            if (data is Surface surface)
            {
                return !Utils.IsTrimmed(surface);
            }

            return Utils.HasValue(data, "primitive", primitive)
                    && objectType.IsAssignableFrom(typeof(Surface));
        }

        public Surface GetEvnolioObject(object context = null)
        {
            Point[][] controlPoints;
            double[][] weights;
            CalcControlPoints(out controlPoints, out weights);

            var nurbsSurface = NurbsSurface.ByControlPointsWeightsKnots(
                controlPoints,
                weights,
                UKnots,
                VKnots,
                UDegree,
                VDegree);

            // The temporary control points are disposed once the surface is built, since only the
            // surface is returned.
            controlPoints.ForEach(p => p.ForEach(el => el.Dispose()));


            if (!string.IsNullOrEmpty(Id))
            {
                nurbsSurface.Tags.AddTag("evnolioId", Id);
            }
            return nurbsSurface;
        }

        public void SetEvnolioObject(Surface surface, object context = null)
        {
            // Every surface kind goes through its NURBS form, so the record always describes a
            // NurbsSurface.
            var nurbsSurface = surface.ToNurbsSurface();

            UDegree = nurbsSurface.DegreeU;
            VDegree = nurbsSurface.DegreeV;
            UKnots = nurbsSurface.UKnots();
            VKnots = nurbsSurface.VKnots();

            FillControlPoints(nurbsSurface);

            string unit = Utils.GetLinkedDocumentUnit();
            if(!string.IsNullOrEmpty(unit))
            {
                Units = new ObjectUnits();
                Units["controlPoints"] = unit;
            }
        }

        /// <summary>
        /// The outer list count is taken as rowsV and the first row's length as rowsU, and each
        /// direction needs control count + degree + 1 knots. uKnotMatch pairs the outer index with
        /// UKnots, while vKnotMatch pairs it with VKnots. For a 4-row by 3-column grid with UDegree
        /// 3 and VDegree 2, uKnotMatch needs 8 UKnots and 6 VKnots. When both fit, the uKnotMatch
        /// layout wins; when neither fits, it throws.
        /// </summary>
        private void CalcControlPoints(out Point[][] points, out double[][] weights)
        {
            int rowsV = this.ControlPoints.Count;
            int rowsU = this.ControlPoints[0].Count;

            bool uKnotMatch = (rowsU + this.VDegree + 1 == this.VKnots.Length)
                    && (rowsV + this.UDegree + 1 == this.UKnots.Length);
            bool vKnotMatch = (rowsU + this.UDegree + 1 == this.UKnots.Length)
                    && (rowsV + this.VDegree + 1 == this.VKnots.Length);

            if (!uKnotMatch && !vKnotMatch)
            {
                throw new Exception("Invalid number of knots in a Nurbs surface");
            }

            // Missing weights default to 1.0 for every control point, and this default is kept on
            // the property.
            if (this.Weights == null)
            {
                this.Weights = Enumerable.Repeat<double>(1.0, rowsU * rowsV).ToArray();
            }

            //rows is V
            if (uKnotMatch)
            {
                points = new Point[rowsV][];
                weights = new double[rowsV][];
                for (int i = 0; i < rowsV; i++)
                {
                    points[i] = new Point[rowsU];
                    weights[i] = new double[rowsU];
                    for (int j = 0; j < rowsU; j++)
                    {
                        points[i][j] = Point.ByCoordinates(this.ControlPoints[i][j][0], this.ControlPoints[i][j][1], this.ControlPoints[i][j][2]);
                        weights[i][j] = Weights[j + (rowsU * i)];
                    }
                }
                return;
            }

            // This is the transposed layout: output rows run over rowsU and read
            // ControlPoints[j][i], and weights are read from index i + rowsU * j.
            points = new Point[rowsU][];
            weights = new double[rowsU][];
            for (int i = 0; i < rowsU; i++)
            {
                points[i] = new Point[rowsV];
                weights[i] = new double[rowsV];
                for (int j = 0; j < rowsV; j++)
                {
                    points[i][j] = Point.ByCoordinates(this.ControlPoints[j][i][0], this.ControlPoints[j][i][1], this.ControlPoints[j][i][2]);
                    weights[i][j] = Weights[i + (rowsU * j)];
                }
            }
        }

        public void ApplyUnits()
        {
            string sceneUnit = Utils.GetLinkedDocumentUnit();
            if (string.IsNullOrEmpty(sceneUnit))
            {
                return;
            }

            // Only the control point coordinates are converted; knots, degrees and weights are
            // left unchanged.
            string propertyUnit = Units["controlPoints"];
            if(!string.IsNullOrEmpty(propertyUnit) && propertyUnit != sceneUnit)
            {
                ControlPoints = ControlPoints.Select(
                    controlPoint => controlPoint.Select(
                        coord => Evnolio.SDK.Units.Convert(propertyUnit, sceneUnit, coord).ToList()).ToList()).ToList();
            }
        }

        private void FillControlPoints(NurbsSurface nurbsSurface)
        {
            ControlPoints = new List<List<List<double>>>();
            int rows;

            // Non-rational surfaces, or ones with no weights, store null, so GetEvnolioObject
            // later fills in 1.0 for each point.
            if (!nurbsSurface.IsRational || nurbsSurface.Weights() == null)
            {
                this.Weights = null;
            }
            else
            {
                var weights = nurbsSurface.Weights();
                rows = weights.Length;
                var cols = rows == 0 ? 0 : weights[0].Length;
                // Weights are flattened column by column: weights[j][i] lands at j + rows * i.
                // With 2 rows and 3 columns, weights[1][2] goes to index 5. An empty array gives
                // zero columns.
                this.Weights = new double[rows * cols];
                for (int i = 0; i < cols; i++)
                {
                    for (int j = 0; j < rows; j++)
                    {
                        this.Weights[j + (rows * i)] = weights[j][i];
                    }
                }
            }

            var controlPoints = nurbsSurface.ControlPoints();

            // The source is indexed [u][v] and the stored grid [v][u], so each stored row holds
            // one V index across all U control points.
            for (int i = 0; i < nurbsSurface.NumControlPointsV; i++)
            {
                ControlPoints.Add(new List<List<double>>());
                for (int j = 0; j < nurbsSurface.NumControlPointsU; j++)
                {
                    Point point = controlPoints[j][i];
                    List<double> coordinates = new List<double>() { point.X, point.Y, point.Z };
                    ControlPoints[i].Add(coordinates);
                }
            }
        }
    }
}
