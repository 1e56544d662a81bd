/*
 * Converts Dynamo rectangles to and from a center point, a width and height pair and an optional
 * plane orientation. The plane's X axis is stored in Reference and its normal in Axis only when
 * they differ from world X and Z, so null means the default. The getter rebuilds a coordinate
 * system from these axes at the stored center and creates the rectangle from the two dimensions.
 * ApplyUnits converts both the dimensions and the origin from their recorded unit into the current
 * document unit.
 */
using System;
using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using Evnolio.SDK.Serialization;
using Newtonsoft.Json;
using System.Xml.Serialization;
using Evnolio.SDK.Logger;
using Evnolio.Dynamo.Converters.Properties;
using Evnolio.SDK;

namespace Evnolio.Dynamo.Converters.DynamoConverters
{
  [EvnolioType("rectangle", typeof(Rectangle))]
  public class EvnolioRectangle : IEvnolioConverter
  {
    private IEvnolioLogger Logger = LogHelper.GetLogger(Resources.DyLog);

    [JsonProperty("origin")]
    public List<double> Origin { get; set; }

    [JsonProperty("dimensions")]
    public List<double> Dimensions { get; set; }

    [XmlArray(IsNullable = true)]
    [JsonProperty("axis", NullValueHandling = NullValueHandling.Ignore)]
    public double[] Axis { get; set; }

    [XmlArray(IsNullable = true)]
    [JsonProperty("reference", NullValueHandling = NullValueHandling.Ignore)]
    public double[] Reference { get; set; }

    [JsonProperty("primitive")]
    public string Primitive => "rectangle";

    [XmlIgnore]
    [JsonProperty("units", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, string> Units { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    public object EvnolioObject
    {
      get
      {
        // Defaults to standard x-axis for transform plane reference if not defined
        Vector xA = Vector.XAxis();
        if (Reference != null)
        {
          xA = Vector.ByCoordinates(Reference[0], Reference[1], Reference[2]);
        }
        // Defaults to standard z-axis for transform plane base axis if not defined
        Vector zA = Vector.ZAxis();
        if (Axis != null)
        {
          zA = Vector.ByCoordinates(Axis[0], Axis[1], Axis[2]);
        }
        // The Y axis is derived as Z cross X to complete a right-handed frame; with the defaults,
        // (0,0,1) × (1,0,0) gives (0,1,0).
        Vector yA = zA.Cross(xA);

        var center = Point.ByCoordinates(Origin[0], Origin[1], Origin[2]);
        Autodesk.DesignScript.Geometry.Plane plane = Autodesk.DesignScript.Geometry.Plane.ByOriginXAxisYAxis(center, xA, yA);
        CoordinateSystem cs = CoordinateSystem.ByOriginVectors(center, xA, yA, zA);

        // Dimensions[0] is used as width and Dimensions[1] as length, matching the Width and
        // Height order the setter writes.
        Rectangle rec = Rectangle.ByWidthLength(cs, Dimensions[0], Dimensions[1]);
        return rec;
      }
      set
      {
        Rectangle rectangle = value as Rectangle;
        if (rectangle != null)
        {
          // Origin holds the rectangle's center, which the getter uses as the coordinate system
          // origin.
          Origin = new List<double>(){rectangle.Center().X, rectangle.Center().Y, rectangle.Center().Z};
          Dimensions = new List<double>(){rectangle.Width, rectangle.Height};
          Autodesk.DesignScript.Geometry.Plane plane = rectangle.BasePlane();
          if (!plane.XAxis.Equals(Vector.XAxis()))
          {
            Reference = new Double[]{plane.XAxis.X, plane.XAxis.Y, plane.XAxis.Z};
          }
          // The normal is the cross product of the plane's X and Y axes written out by component.
          // For X (1,0,0) and Y (0,1,0) it is (0,0,1), which equals world Z, so Axis is left
          // unset.
          Vector n = Vector.ByCoordinates(
            plane.XAxis.Y * plane.YAxis.Z - plane.XAxis.Z * plane.YAxis.Y, 
            plane.XAxis.Z * plane.YAxis.X - plane.XAxis.X * plane.YAxis.Z, 
            plane.XAxis.X * plane.YAxis.Y - plane.XAxis.Y * plane.YAxis.X
          );
          if (!n.Equals(Vector.ZAxis()))
          {
            Axis = new Double[]{n.X, n.Y, n.Z};
          }

          string unitController = string.Empty;
          try
          {
            unitController = RevitHelper.GetLinkedDocumentUnit();
          }
          catch (Exception e)
          {
            Logger.Error(e);
          }
          if (!string.IsNullOrEmpty(unitController))
          {
            Units = new Dictionary<string, string>();
            // The lengths and the center position share the same recorded unit.
            Units.Add("dimensions", unitController);
            Units.Add("origin", unitController);
          }
        }
      }
    }

    [XmlIgnore]
    [JsonIgnore]
    public object SerializationObject
    {
      get { return this; }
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
      // Nothing is converted when the current unit is unknown or no units were recorded; after
      // that, each key is converted only if it carries a unit.
      if (string.IsNullOrEmpty(unitController) || Units == null)
      {
        return;
      }
      string sUnit = string.Empty;
      Units.TryGetValue("dimensions", out sUnit);
      if (!string.IsNullOrEmpty(sUnit))
      {
        Dimensions = Evnolio.SDK.Units.Convert(sUnit, unitController, Dimensions);
      }
      sUnit = string.Empty;
      Units.TryGetValue("origin", out sUnit);
      if (!string.IsNullOrEmpty(sUnit))
      {
        Origin = Evnolio.SDK.Units.Convert(sUnit, unitController, Origin);
      }
    }
  }
}
