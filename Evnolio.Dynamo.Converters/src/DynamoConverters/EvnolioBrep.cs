/*
 * Carries solids and other topologies as base64-encoded SAT data. Assigning a Topology to
 * EvnolioObject exports it to a temporary SAT file scaled by the document units, stores the bytes
 * in Content and sets Format to "sat". Reading EvnolioObject reverses this by writing the bytes to
 * another temporary file, importing them and rescaling. Units are handled only through these scale
 * factors, so the Units dictionary is never filled here and ApplyUnits does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.DesignScript.Geometry;
using Evnolio.SDK.Serialization;
using Newtonsoft.Json;
using Evnolio.SDK.Logger;
using Evnolio.SDK;
using Evnolio.Dynamo.Converters.Properties;

namespace Evnolio.Dynamo.Converters.DynamoConverters
{
  [EvnolioType("brep", typeof (Topology), typeof (Cylinder), typeof (Cone), typeof (Solid), typeof (Sphere))]
  public class EvnolioBrep : IEvnolioConverter
  {
    private const string formatDefaultDynamo = "sat";
    private string format;
    private IEvnolioLogger logger = LogHelper.GetLogger(Resources.DyLog);

    [JsonProperty("primitive")]
    public string Primitive => "brep";

    [JsonProperty("format")]
    public string Format
    {
      get { return format; }
      set { format = value; }
    }

    [JsonProperty("content")]
    public string Content { get; set; }

    [JsonProperty("units", NullValueHandling = NullValueHandling.Ignore)]
    [XmlIgnore]
    public Dictionary<string, string> Units { get; set; }


    [JsonIgnore]
    [XmlIgnore]
    public object EvnolioObject
    {
      get
      {
        // Any format other than "sat", including null, cannot be imported, so the converter itself
        // is returned with its payload untouched.
        if (format != formatDefaultDynamo)
        {
          return this;
        }

        string tempFileName = GetTempFileName();
        byte[] data = Convert.FromBase64String(Content);
        File.WriteAllBytes(tempFileName, data);

        Geometry[] geo;
        try
        {
          geo = Geometry.ImportFromSAT(tempFileName);
        }
        finally
        {
          // The temporary file is removed even when the import throws.
          File.Delete(tempFileName);
        }

        double scale = 1;
        try
        {
          // Import divides 1000 by the document's scale to millimetres, which inverts the export
          // scale; a value of 500 gives a factor of 2. If the lookup fails the factor stays 1,
          // which matches the 1000 the setter falls back to.
          scale = 1000 / RevitHelper.GetDocumentUnitsScaleToMM();
        }
        catch (Exception e)
        {
          logger.Warn(e);
        }

        if (scale != 1)
        {
          for (int i = 0; i < geo.Length; i++)
          {
            geo[i] = geo[i].Scale(scale);
          }
        }

        if (geo.Any())
        {
          // Only the first imported Topology is returned, and any other geometry in the file is
          // dropped; null comes back when nothing is a Topology.
          return geo.OfType<Topology>().FirstOrDefault();
        }

        return null;
      }
      set
      {
        var topology = value as Topology;
        if (topology != null)
        {
          double scale = 1000;
          try
          {
            scale = RevitHelper.GetDocumentUnitsScaleToMM();
          }
          catch (Exception e)
          {
            logger.Warn(e);
          }

          Format = formatDefaultDynamo;
          string tempFileName = GetTempFileName();
          topology.ExportToSAT(tempFileName, scale);
          byte[] data = File.ReadAllBytes(tempFileName);
          Content = Convert.ToBase64String(data);

          File.Delete(tempFileName);
        }
      }
    }

    /// <summary>
    /// Builds a random file name with the sat extension inside the system temp folder, so each
    /// conversion gets its own file.
    /// </summary>
    private string GetTempFileName()
    {
      string outFileName = Path.GetRandomFileName();
      outFileName = Path.ChangeExtension(outFileName, formatDefaultDynamo);
      outFileName = Path.Combine(Path.GetTempPath(), outFileName);
      return outFileName;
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

    }
  }
  
}
