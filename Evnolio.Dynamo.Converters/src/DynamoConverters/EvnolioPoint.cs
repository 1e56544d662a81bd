/*
 * Wraps a single Dynamo Point as a three-value coordinate list. The setter copies the coordinates
 * and tags them with the linked document unit. ApplyUnits converts them from that unit into the
 * current document unit, and the getter rebuilds the point from the first three values.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Autodesk.DesignScript.Geometry;
using Evnolio.SDK.Serialization;
using Newtonsoft.Json;
using Evnolio.SDK.Logger;
using Evnolio.SDK;
using Evnolio.Dynamo.Converters.Properties;

namespace Evnolio.Dynamo.Converters.DynamoConverters
{
  [EvnolioType("point", typeof (Point))]
  public class EvnolioPoint : IEvnolioConverter
  {
    private IEvnolioLogger Logger = LogHelper.GetLogger(Resources.DyLog);

    [JsonProperty("primitive")]
    public string Primitive => "point";

    [JsonProperty("point")]
    public List<double> Point { get; set; }

    [XmlIgnore]
    [JsonProperty("units", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, string> Units { get; set; }

    [JsonIgnore]
    public object EvnolioObject
    {
      get
      {
        return Autodesk.DesignScript.Geometry.Point.ByCoordinates(Point[0], Point[1], Point[2]);
      }
      set
      {
        var point = value as Autodesk.DesignScript.Geometry.Point;
        if (point != null)
        {
          Point = new List<double>(){point.X, point.Y, point.Z};
        }
        
        // The unit lookup sits outside the type check, so it runs for any assigned value,
        // including one that is not a Point.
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
          // Units is created only when a unit was found; otherwise it stays null and ApplyUnits
          // does nothing.
          Units = new Dictionary<string, string>();
          Units.Add("point", unitController);
        }
      }
    }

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
      if (string.IsNullOrEmpty(unitController) || Units == null)
      {
        return;
      }
      string pointUnit = string.Empty;
      Units.TryGetValue("point", out pointUnit);
      // A missing "point" key leaves pointUnit null and the coordinates unchanged.
      if (!string.IsNullOrEmpty(pointUnit))
      {
        Point = Evnolio.SDK.Units.Convert(pointUnit, unitController, Point);
      }
    }
  }
}
