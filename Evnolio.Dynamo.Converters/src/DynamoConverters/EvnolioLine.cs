/*
 * Converts a Dynamo Line to start and end XYZ lists and back. The setter tags both endpoints with
 * the linked document unit when one is available. ApplyUnits converts each endpoint from its
 * tagged unit into the current document unit, and the getter builds a line from the first three
 * values of each list.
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
  [EvnolioType("line", typeof (Autodesk.DesignScript.Geometry.Line))]
  public class EvnolioLine : IEvnolioConverter
  {
    private IEvnolioLogger Logger = LogHelper.GetLogger(Resources.DyLog);

    [JsonProperty("primitive")]
    public string Primitive => "line";

    [JsonProperty("start")]
    public List<double> Start { get; set; }

    [JsonProperty("end")]
    public List<double> End { get; set; }

    [XmlIgnore]
    [JsonProperty("units", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, string> Units { get; set; }

    [JsonIgnore]
    [XmlIgnore]
    public object EvnolioObject
    {
      get
      {
        // Start and End must each hold at least three values.
        Point start = Point.ByCoordinates(Start[0], Start[1], Start[2]);
        Point end = Point.ByCoordinates(End[0], End[1], End[2]);
        return Autodesk.DesignScript.Geometry.Line.ByStartPointEndPoint(start, end);
      }
      set
      {
        var line = value as Autodesk.DesignScript.Geometry.Line;
        if (line != null)
        {
          Start = new List<double>(){line.StartPoint.X, line.StartPoint.Y, line.StartPoint.Z};
          End = new List<double>(){line.EndPoint.X, line.EndPoint.Y, line.EndPoint.Z};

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
            // Units is created only when a unit was found. Otherwise it stays null, is omitted
            // from JSON, and ApplyUnits returns early.
            Units = new Dictionary<string, string>();
            Units.Add("start", unitController);
            Units.Add("end", unitController);
          }
        }
      }
    }

    [JsonIgnore]
    [XmlIgnore]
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
      // Nothing is converted when the current unit is unknown or no units were recorded.
      if (string.IsNullOrEmpty(unitController) || Units == null)
      {
        return;
      }
      string sUnit = string.Empty;
      Units.TryGetValue("start", out sUnit);
      if (!string.IsNullOrEmpty(sUnit))
      {
        Start = Evnolio.SDK.Units.Convert(sUnit, unitController, Start);
      }
      // TryGetValue overwrites sUnit and sets it to null when "end" is missing, so the start unit
      // is never reused for the end point.
      Units.TryGetValue("end", out sUnit);
      if (!string.IsNullOrEmpty(sUnit))
      {
        End = Evnolio.SDK.Units.Convert(sUnit, unitController, End);
      }
    }
  }
}
