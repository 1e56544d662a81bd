/*
 * Converts Dynamo meshes to vertex coordinate lists and face index lists and back. Reading
 * EvnolioObject keeps triangles and quads as they are and splits larger polygons into triangles.
 * Assigning a Mesh records each face as four indices when it is a quad and three otherwise, and
 * tags the vertices with the linked document unit. ApplyUnits rewrites the vertex list in the
 * current document unit before geometry is rebuilt.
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
  [EvnolioType("mesh", typeof (Mesh))]
  public class EvnolioMesh : IEvnolioConverter
  {
    private IEvnolioLogger Logger = LogHelper.GetLogger(Resources.DyLog);

    [JsonProperty("primitive")]
    public string Primitive => "mesh";

    [JsonProperty("vertices")]
    public List<List<double>> Vertices { get; set; }

    [JsonProperty("faces")]
    public List<List<uint>> Faces { get; set; }

    [JsonProperty("units", NullValueHandling = NullValueHandling.Ignore)]
    [XmlIgnore]
    public Dictionary<string, string> Units { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    public object EvnolioObject
    {
      get
      {
        var vertices = new List<Point>();
        var faces = new List<IndexGroup>();
        // Every vertex must hold at least three values, read as X, Y, Z, and face indices refer to
        // positions in this list.
        foreach (var v in Vertices)
        {
          vertices.Add(Point.ByCoordinates(v[0], v[1], v[2]));
        }
        // Faces with fewer than three indices match no branch and are skipped.
        foreach (var f in Faces)
        {
          if (f.Count == 3)
          {
            faces.Add(IndexGroup.ByIndices(f[0], f[1], f[2]));
          }
          else if (f.Count == 4)
          {
            faces.Add(IndexGroup.ByIndices(f[0], f[1], f[2], f[3]));
          }
          else if (f.Count > 4)
          {
            // Polygons are fanned from their first index into Count - 2 triangles; face
            // [0,1,2,3,4] becomes (0,1,2), (0,2,3) and (0,3,4).
            for (int i = 0; i < f.Count - 2; i++)
            {
              faces.Add(IndexGroup.ByIndices(f[0], f[i+1], f[i+2]));
            }
          }
        }
        Mesh geometryObject = Mesh.ByPointsFaceIndices(vertices, faces);
        return geometryObject;
      }
      set
      {
        var mesh = value as Mesh;
        if (mesh != null)
        {
          Vertices = new List<List<double>>();
          Faces = new List<List<uint>>();
          foreach (var v in mesh.VertexPositions)
          {
            Vertices.Add(new List<double>(){v.X, v.Y, v.Z});
          }
          foreach (var f in mesh.FaceIndices)
          {
            // Any face whose Count is not 4 is stored as the triangle A, B, C.
            if (f.Count == 4)
            {
              Faces.Add(new List<uint>(){f.A, f.B, f.C, f.D});
            }
            else
            {
              Faces.Add(new List<uint>(){f.A, f.B, f.C});
            }
          }
          string unitController = string.Empty;
          try
          {
            // Units is created before the lookup, so it remains an empty dictionary when the
            // helper throws or returns no unit.
            Units = new Dictionary<string, string>();
            unitController = RevitHelper.GetLinkedDocumentUnit();
          }
          catch (Exception e)
          {
            Logger.Error(e);
          }
          if (!string.IsNullOrEmpty(unitController))
          {
            Units.Add("vertices", unitController);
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
      if (string.IsNullOrEmpty(unitController) || Units == null)
      {
        return;
      }
      string verticesUnit = string.Empty;
      Units.TryGetValue("vertices", out verticesUnit);
      if (!string.IsNullOrEmpty(verticesUnit))
      {
        List<List<double>> points = new List<List<double>>();
        // Each vertex is converted separately, and the list is then replaced as a whole.
        foreach (var vertex in Vertices)
        {
          points.Add(Evnolio.SDK.Units.Convert(verticesUnit, unitController, vertex));
        }
        Vertices = points;
      }
    }
  }
}
