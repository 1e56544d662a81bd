/*
 * Converts between a Dynamo Mesh and a serializable mesh record made of vertex coordinate triples
 * and face index lists. SetEvnolioObject reads the vertices and the triangle or quad faces from a
 * Mesh and tags the vertices with the linked document unit. ApplyUnits rescales the vertices into
 * the current document unit. GetEvnolioObject rebuilds the Mesh, splitting larger faces into
 * triangles, and tags it with the id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evnolio.Serialization;
using Autodesk.DesignScript.Geometry;
using Evnolio.SDK;
using System.Xml.Serialization;

namespace Evnolio.Dynamo.Converters.Primitives
{
    public class EvnolioMesh:IConverter<Mesh>, IUnitfullClass
    {
        const string primitive = "mesh";

        [JsonProperty("primitive", false)]
        public string Primitive { get { return primitive; } }

        [JsonProperty("id", true)]
        public string Id { get; set; }

        [JsonProperty("vertices", false)]
        public List<List<double>> Vertices { get; private set; }

        [JsonProperty("faces", false)]
        public List<List<uint>> Faces { get; private set; }

        [JsonProperty("isSolid", false)]
        public bool IsSolid { get { return false; } }

        [XmlIgnore]
        [JsonProperty("units", true)]
        public ObjectUnits Units { get; set; }

        /// <summary>
        /// An exact Mesh target always matches; otherwise the data must carry primitive "mesh" and
        /// the target type must accept a Mesh.
        /// </summary>
        public static bool CanConvert(object data, Type objectType)
        {
            if (typeof(Mesh) == objectType)
            {
                return true;
            }

            return Utils.HasValue(data, "primitive", primitive)
                    && objectType.IsAssignableFrom(typeof(Mesh));
        }

        public Mesh GetEvnolioObject(object context = null)
        {
            List<IndexGroup> faceIndices = new List<IndexGroup>();
            // Each vertex list is read as x, y, z, and any extra entries are ignored.
            List<Point> vertices = Vertices.Select(
                vertice => Point.ByCoordinates(vertice[0], vertice[1], vertice[2])).ToList();

            foreach(List<uint> face in Faces)
            {
                if(face.Count == 3)
                {
                    faceIndices.Add(IndexGroup.ByIndices(face[0], face[1], face[2]));
                    continue;
                }
                if (face.Count == 4)
                {
                    faceIndices.Add(IndexGroup.ByIndices(face[0], face[1], face[2], face[3]));
                    continue;
                }
                // Faces with more than four indices are fanned from their first index. A
                // five-index face a,b,c,d,e gives a,b,c, then a,c,d, then a,d,e, that is Count - 2
                // triangles. Faces with fewer than three indices match no branch and are dropped.
                if(face.Count > 4)
                {
                    for(int i = 0; i < face.Count - 2; i++)
                    {
                        faceIndices.Add(IndexGroup.ByIndices(face[0], face[i + 1], face[i + 2]));
                    }
                    continue;
                }
            }
            Mesh mesh = Mesh.ByPointsFaceIndices(vertices, faceIndices);
            // The temporary points are disposed once the mesh is built, since only the mesh is
            // returned.
            vertices.ForEach(p => p.Dispose());
            if (!string.IsNullOrEmpty(Id))
            {
                mesh.Tags.AddTag("evnolioId", Id);
            }
            return mesh;
        }

        public void SetEvnolioObject(Mesh mesh, object context = null)
        {
            Vertices = new List<List<double>>();
            Faces = new List<List<uint>>();

            foreach(Point point in mesh.VertexPositions)
            {
                Vertices.Add(new List<double> { point.X, point.Y, point.Z });
            }

            foreach(var face in mesh.FaceIndices)
            {
                List<uint> f = new List<uint> { face.A, face.B, face.C };
                // A face gets a fourth index only when its Count is 4, so quads keep D and
                // triangles stay at three indices.
                if(face.Count == 4u)
                {
                    f.Add(face.D);
                }
                Faces.Add(f);
            }

            string unit = Utils.GetLinkedDocumentUnit();
            if(!string.IsNullOrEmpty(unit))
            {
                Units = new ObjectUnits();
                Units["vertices"] = unit;
            }
        }

        public void ApplyUnits()
        {
            string sceneUnit = Utils.GetLinkedDocumentUnit();
            if (string.IsNullOrEmpty(sceneUnit))
            {
                return;
            }

            // Only the "vertices" key is consulted. Conversion happens only when both units are
            // set and differ, and each vertex triple is converted from its stored unit to the
            // scene unit.
            string propertyUnit = Units["vertices"];
            if (!string.IsNullOrEmpty(propertyUnit) && propertyUnit != sceneUnit)
            {
                Vertices = Vertices.Select(vertex => Evnolio.SDK.Units.Convert(propertyUnit, sceneUnit, vertex).ToList()).ToList();
            }
        }
    }
}
