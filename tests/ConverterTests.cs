/*
 * Tests conversion of Dynamo geometry to and from JSON cell values, using the settings from
 * Settings. Values are written with DataProcessor.StoreObject and read back by parsing the JSON
 * and populating a DynamoDataWrapper. The tests cover round trips of nested geometry lists, unit
 * conversion of values imported in feet, scenes made of groups and instances, the primitive name
 * that each kind of surface or solid is stored under, and unknown primitives.
 */
using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using Evnolio.Dynamo.Converters;
using Evnolio.Serialization;
using Evnolio.Serialization.Serializers;
using Xunit;

namespace Evnolio.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// The settings that Evnolio.Dynamo's SerializationUtil reads and writes cell values with, less its
        /// catch-all for unsupported values.
        /// </summary>
        private static SerializationSettings Settings()
        {
            // EnableUnitsSupport lets a value carry a "units" map, as in the feet test. NotStore
            // keeps dictionaries from being stored as objects.
            var settings = new SerializationSettings
            {
                EnableUnitsSupport = true,
                StoreDictionaryToObject = SerializationSettings.StoreDictionaryMode.NotStore,
            };
            // Geometry is converted by the serializer built from Utils.ConverterTypes. Without it,
            // geometry values would not turn into primitives.
            settings.CustomSerializers.Add(new ConvertersSerializer(Utils.ConverterTypes));
            return settings;
        }

        private static object Read(string json)
        {
            // The JSON is parsed into plain objects first, then populated into a DynamoDataWrapper
            // whose Value is the Dynamo value.
            return DataProcessor.PopulateObject<DynamoDataWrapper>(DataSerializer.Deserialize<object>(json), Settings()).Value;
        }

        private static object PrimitiveOf(object value)
        {
            // The stored JSON is parsed back into a dictionary so that a test can read the
            // "primitive" name under which the value was stored.
            return ((Dictionary<string, object>)DataSerializer.Deserialize<object>(DataProcessor.StoreObject(value, Settings())))["primitive"];
        }

        private static Point P(double x, double y, double z)
        {
            return Point.ByCoordinates(x, y, z);
        }

        [Fact]
        public void GeometryListRoundTripsThroughJson()
        {
            var line = Line.ByStartPointEndPoint(P(1, 2, 3), P(4, 6, 3));
            var arc = Arc.ByThreePoints(P(1, 0, 0), P(0, 1, 0), P(-1, 0, 0));
            var cuboid = Cuboid.ByLengths(CoordinateSystem.Identity(), 1, 2, 3);
            var solid = Solid.ByUnion(new Solid[] { cuboid, Sphere.ByCenterPointRadius(P(0, 0, 2), 1) });
            var value = new List<object> { P(1, 2, 3), line, arc, new List<object> { cuboid, solid } };

            // Lists come back as object arrays, the nested list included, so the expected value
            // below uses object[] where the input used List<object>.
            var back = (object[])Read(DataProcessor.StoreObject(value, Settings()));

            Assert.Equal(new object[] { P(1, 2, 3), line, arc, new object[] { cuboid, solid } }, back);
        }

        [Fact]
        public void ImportInFeetComesBackInDocumentMetres()
        {
            var back = (object[])Read("[{\"primitive\":\"line\",\"start\":[0,0,0],\"end\":[10,0,0],\"units\":{\"start\":\"feet\",\"end\":\"feet\"}}," +
                "{\"primitive\":\"vector\",\"coords\":[0,0,1],\"units\":{\"coords\":\"feet\"}}]");

            // A value in feet is read into metres: 10 ft × 0.3048 = 3.048 m for the end of the
            // line, and 1 ft gives 0.3048 for the vector.
            Assert.Equal(Line.ByStartPointEndPoint(P(0, 0, 0), P(3.048, 0, 0)), back[0]);
            Assert.Equal(Vector.ByCoordinates(0, 0, 0.3048), back[1]);
        }

        [Fact]
        public void SceneWithAGroupWithoutChildrenPlacesItsInstances()
        {
            const string identity = "[1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1]";
            // The three entries are a group without children, an instance that places entity "p"
            // by the identity matrix, and the point "p".
            var scene = (IList<object>)Read("[{\"primitive\":\"group\",\"id\":\"g\",\"matrix\":" + identity + "}," +
                "{\"primitive\":\"instance\",\"id\":\"i\",\"entity\":\"p\",\"matrix\":" + identity + "}," +
                "{\"primitive\":\"point\",\"id\":\"p\",\"point\":[1,2,3]}]");

            // The group with no children reads as an empty list. The instance reads as its entity,
            // placed unchanged at (1, 2, 3).
            Assert.Empty((IList<object>)scene[0]);
            Assert.Equal(P(1, 2, 3), scene[1]);
        }

        [Fact]
        public void SurfacesAndSolidsAreClaimedByTheirExactKind()
        {
            var p = new[] { new[] { P(0, 0, 0), P(0, 1, 1) }, new[] { P(1, 0, 0), P(1, 1, 0) } };
            var surface = NurbsSurface.ByControlPointsWeightsKnots(p, new[] { new[] { 1.0, 1 }, new[] { 1.0, 1 } }, new[] { 0.0, 0, 1, 1 }, new[] { 0.0, 0, 1, 1 }, 1, 1);
            var cuboid = Cuboid.ByLengths(CoordinateSystem.Identity(), 1, 1, 1);

            Assert.Equal("surface", PrimitiveOf(surface));
            // A surface with no single NURBS form counts as trimmed.
            Assert.Equal("brep", PrimitiveOf(PolySurface.ByJoinedSurfaces(new[] { surface })));
            // A cuboid is stored as "block", but the solid from a union of that one cuboid is
            // stored as "brep".
            Assert.Equal("block", PrimitiveOf(cuboid));
            Assert.Equal("brep", PrimitiveOf(Solid.ByUnion(new Solid[] { cuboid })));
        }

        [Fact]
        public void UnknownPrimitiveFailsAtTopLevelAndStaysRawInANestedList()
        {
            // An unknown primitive at the top level throws SerializationException. One level down
            // in a list, it is kept as a raw dictionary instead.
            Assert.Throws<SerializationException>(() => Read("[{\"primitive\":\"torus\"}]"));

            var nested = (object[])((object[])Read("[[{\"primitive\":\"torus\"}]]"))[0];
            Assert.Equal("torus", ((Dictionary<string, object>)nested[0])["primitive"]);
        }
    }
}
