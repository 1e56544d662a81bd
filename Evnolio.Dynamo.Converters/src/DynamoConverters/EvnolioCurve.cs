/*
 * Converts Dynamo curves to and from NURBS data: degree, knot vector, XYZ control points and
 * optional weights. Assigning a curve turns it into a NurbsCurve and copies its data. It drops the
 * weights when the curve is not rational and records the linked document unit for the control
 * points. ApplyUnits converts the control points from that recorded unit into the current one, so
 * it should run before EvnolioObject is read, so that geometry is rebuilt in current units.
 * Degree-1 curves are serialized through EvnolioPolyline instead.
 */
using System;
using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using System.Linq;
using System.Xml.Serialization;
using Evnolio.SDK.Serialization;
using Newtonsoft.Json;
using Evnolio.SDK.Logger;
using Evnolio.SDK;
using Evnolio.Dynamo.Converters.Properties;

namespace Evnolio.Dynamo.Converters.DynamoConverters
{
  [EvnolioType("curve", typeof (NurbsCurve), typeof (Curve), typeof (Helix), typeof (Ellipse), typeof (EllipseArc))]
  public class EvnolioCurve : IEvnolioConverter
  {
    private IEvnolioLogger Logger = LogHelper.GetLogger(Resources.DyLog);

    [JsonProperty("degree")]
    public int Degree { get; set; }

    [JsonProperty("knots")]
    public List<double> Knots { get; set; }

    [JsonProperty("controlPoints")]
    public List<List<double>> ControlPoints { get; set; }

    [XmlArray(IsNullable = true)]
    [JsonProperty("weights", NullValueHandling = NullValueHandling.Ignore)]
    public double[] Weights { get; set; }

    [JsonProperty("primitive")]
    public string Primitive => "curve";

    [JsonProperty("units", NullValueHandling = NullValueHandling.Ignore)]
    [XmlIgnore]
    public Dictionary<string, string> Units { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    public object EvnolioObject
    {
      get
      {
        var points = new List<Point>();
        // Weights are used only when present. With four control points and no Weights, this array
        // is filled with ones and then replaced by an empty array below, so an empty weight array
        // is passed on.
        var weights = new double[ControlPoints.Count];
        for (int i = 0; i < ControlPoints.Count; i++)
        {
          if (Weights == null || Weights.Count() == 0)
          {
            weights[i] = 1;
          }
          else
          {
            weights[i] = Weights[i];
          }
          // Each control point must hold at least three values, read as X, Y, Z.
          points.Add(Point.ByCoordinates(ControlPoints[i][0], ControlPoints[i][1], ControlPoints[i][2]));
        }
        if (Weights == null || Weights.Count() == 0)
        {
          weights = new double[0];
        }
        NurbsCurve geometryObject = NurbsCurve.ByControlPointsWeightsKnots(points, weights, Knots.ToArray(), Degree);
        return geometryObject;
      }
      set
      {
        var curve = value as Curve;
        if (curve != null)
        {
          NurbsCurve nurbsCurve = curve.ToNurbsCurve();
          Degree = nurbsCurve.Degree;
          Knots = nurbsCurve.Knots().ToList();
          Weights = nurbsCurve.Weights();

          if (Knots == null)
          {
            return;
          }
          if (!nurbsCurve.IsRational)
          {
            // Clearing the weights of a non-rational curve keeps "weights" out of the JSON, and
            // the getter then passes an empty weight array.
            Weights = null;
          }
          
          ControlPoints = new List<List<double>>();
          foreach (var p in nurbsCurve.ControlPoints())
          {
            List<double> point = new List<double>(){p.X, p.Y, p.Z};
            ControlPoints.Add(point);
          }

          string unitController = string.Empty;
          try
          {
            // Units is created before the lookup, so it stays an empty dictionary rather than null
            // when the helper throws or returns no unit.
            Units = new Dictionary<string, string>();
            unitController = RevitHelper.GetLinkedDocumentUnit();
          }
          catch (Exception e)
          {
            Logger.Error(e);
          }
          if (!string.IsNullOrEmpty(unitController))
          {
            Units.Add("controlPoints", unitController);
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
        if (Degree != 1)
        {
          // Degree-1 curves are rebuilt through this object's getter and handed to an
          // EvnolioPolyline, which is serialized in place of this converter.
          return this;
        }
        return new EvnolioPolyline() {EvnolioObject = EvnolioObject};
      }
      set { }
    }

    public void ApplyUnits()
    {
      string unitController = string.Empty;
      try
      {
        unitController = RevitHelper.GetLinkedDocumentUnit();
      }
      catch (Exception e)
      {
        Logger.Error(e);
      }
      if (string.IsNullOrEmpty(unitController) || Units == null)
      {
        return;
      }
      string controlPointsUnit = string.Empty;
      // A missing key leaves controlPointsUnit null, which skips the conversion.
      Units.TryGetValue("controlPoints", out controlPointsUnit);
      if (!string.IsNullOrEmpty(controlPointsUnit))
      {
        List<List<double>> points = new List<List<double>>();
        foreach (var controlPoint in ControlPoints)
        {
          points.Add(Evnolio.SDK.Units.Convert(controlPointsUnit, unitController, controlPoint));
        }
        ControlPoints = points;
      }
    }
  }
}
