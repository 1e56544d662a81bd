/*
 * Tests a three-step round trip. DataProcessor.StoreObject turns objects into JSON text, and
 * DataSerializer.Deserialize turns JSON text into a graph of dictionaries, object arrays and plain
 * values. DataProcessor.PopulateObject then builds a typed object from that graph. The nested
 * types cover fields marked with JsonProperty or DataMember, units on IUnitfullClass, flags enums,
 * dictionary interfaces and nullable values. SerializationSettings are passed to each call, and
 * the order of their CustomSerializers list decides which serializer handles a value first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using System.Threading;
using Evnolio.Serialization;
using Evnolio.Serialization.Serializers;
using Xunit;

namespace Evnolio.Tests
{
    public class SerializationTests
    {
        /// <summary>
        /// Point is 0 and Line is 1. The stored JSON shows enums written as these numbers
        /// ("shape":0).
        /// </summary>
        public enum Shape { Point, Line }

        public class Part
        {
            [JsonProperty("label")] public string Label;
            [JsonProperty("shape")] public Shape Shape;
        }

        /// <summary>
        /// ApplyUnits copies the unit of "length" into UnitsSeen. The round-trip test reads
        /// UnitsSeen to show the restored Units were in place when ApplyUnits ran.
        /// </summary>
        public class Measured : IUnitfullClass
        {
            [JsonProperty("name")] public string Name;
            [JsonProperty("length")] public double Length;
            [JsonProperty("part")] public Part Part;
            [JsonProperty("values")] public int[] Values;
            [JsonProperty("units", true)] public ObjectUnits Units { get; set; }
            internal string UnitsSeen;

            public void ApplyUnits()
            {
                UnitsSeen = Units["length"];
            }
        }

        /// <summary>
        /// A long-backed flags enum. Reading the names ["Walls","Roofs"] gives 1 | 4 = 5.
        /// </summary>
        [Flags]
        public enum Layers : long { None = 0, Walls = 1, Roofs = 4 }

        public class Plan
        {
            /// <summary>
            /// Marked with DataMember rather than JsonProperty, and written under the member's own
            /// name "Label".
            /// </summary>
            [DataMember] public string Label;
            [JsonProperty("layers")] public Layers Layers;
            /// <summary>
            /// Declared as an interface, so population has to build a concrete dictionary for it.
            /// </summary>
            [JsonProperty("sizes")] public IDictionary<string, double> Sizes;
            /// <summary>
            /// Read as 3.0 even after the last default custom serializer is removed.
            /// </summary>
            [JsonProperty("height")] public double? Height;
            /// <summary>
            /// The JSON gives it a number too large for a long. It arrives as a BigInteger and is
            /// converted to double.
            /// </summary>
            [JsonProperty("area")] public double Area;
        }

        private static SerializationSettings UnitSettings()
        {
            // Units support is needed for Units to round-trip and for ApplyUnits to see them.
            return new SerializationSettings { EnableUnitsSupport = true };
        }

        [Fact]
        public void StoredObjectReadsBackWithItsUnits()
        {
            var value = new Measured
            {
                Name = "wall \"A\"",
                Length = 12.625,
                Part = new Part { Label = "p", Shape = Shape.Line },
                Values = new[] { 1, 2, 3 },
                Units = new ObjectUnits { ["length"] = "feet" },
            };

            var json = DataProcessor.StoreObject(value, UnitSettings());
            var graph = DataSerializer.Deserialize<object>(json);
            var back = DataProcessor.PopulateObject<Measured>(graph, UnitSettings());

            Assert.Equal(value.Name, back.Name);
            Assert.Equal(value.Length, back.Length);
            Assert.Equal("p", back.Part.Label);
            Assert.Equal(Shape.Line, back.Part.Shape);
            Assert.Equal(new[] { 1, 2, 3 }, back.Values);
            Assert.Equal("feet", back.UnitsSeen);
        }

        [Fact]
        public void ParsedGraphUsesPlainTypes()
        {
            var graph = (Dictionary<string, object>)DataSerializer.Deserialize<object>(
                "{\"a\":{\"b\":[1,2.5,null,true]},\"big\":123456789012345678901234,\"when\":\"2020-01-02T03:04:05+01:00\"}");

            var list = (object[])((Dictionary<string, object>)graph["a"])["b"];
            // Whole numbers parse as long, fractions as double, and null and true as null and
            // bool.
            Assert.Equal(new object[] { 1L, 2.5, null, true }, list);
            // A number too large for a long becomes a BigInteger instead of losing digits.
            Assert.IsType<System.Numerics.BigInteger>(graph["big"]);
            // An ISO date string with an offset becomes a DateTimeOffset, not a string.
            Assert.Equal(new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.FromHours(1)), graph["when"]);
        }

        [Fact]
        public void MembersReadByDataMemberDictionaryInterfaceFlagNamesAndBigNumbers()
        {
            var json = DataProcessor.StoreObject(new Plan { Label = "ground" });
            Assert.StartsWith("{\"Label\":\"ground\"", json);

            var graph = DataSerializer.Deserialize<object>(
                "{\"Label\":\"first\",\"layers\":[\"Walls\",\"Roofs\"],\"sizes\":{\"a\":1.5},\"height\":3,\"area\":123456789012345678901234}");
            var plan = DataProcessor.PopulateObject<Plan>(graph);

            Assert.Equal("first", plan.Label);
            Assert.Equal(Layers.Walls | Layers.Roofs, plan.Layers);
            Assert.Equal(1.5, plan.Sizes["a"]);
            Assert.Equal((double)BigInteger.Parse("123456789012345678901234"), plan.Area);
            var withoutNullable = new SerializationSettings();
            withoutNullable.CustomSerializers.RemoveAt(withoutNullable.CustomSerializers.Count - 1);
            Assert.Equal(3.0, DataProcessor.PopulateObject<Plan>(graph, withoutNullable).Height);
        }

        [Fact]
        public void IntegersConvertToBigIntegerAndAreWrittenInvariantly()
        {
            Assert.Equal(new BigInteger(5), DataProcessor.PopulateObject<BigInteger>(5));

            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            // Sets a culture whose minus sign is U+2212. The output "[-5,-2.5]" still uses the
            // ASCII hyphen, so numbers are written without regard to the thread's culture.
            culture.NumberFormat.NegativeSign = "\u2212";
            var previous = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = culture;
            try
            {
                Assert.Equal("[-5,-2.5]", DataProcessor.StoreObject(new object[] { -5, -2.5 }));
            }
            finally
            {
                // Restoring the culture in finally keeps the changed minus sign away from anything
                // else that runs on this thread.
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }

        [Fact]
        public void ArrayOfThreeDimensionsRoundTrips()
        {
            var cube = new[, ,] { { { 1, 2 }, { 3, 4 } }, { { 5, 6 }, { 7, 8 } } };

            var json = DataProcessor.StoreObject(cube);

            // Written as nested arrays in row-major order. The first index is the outer level: 1,2
            // | 3,4 form the first block.
            Assert.Equal("[[[1,2],[3,4]],[[5,6],[7,8]]]", json);
            Assert.Equal(cube, DataProcessor.PopulateObject<int[, ,]>(DataSerializer.Deserialize<object>(json)));
        }

        [Fact]
        public void UnitsOfANestedPathKeepTheDefaultForTheRest()
        {
            // "m" is the default for every path. Only "part/length" is set, to "ft".
            var units = new ObjectUnits("m") { ["part/length"] = "ft" };

            // The parent "part" and its other children, such as "width", keep the default "m".
            // Only "length" below "part" reads "ft".
            Assert.Equal("m", units["part"]);
            Assert.Equal("m", units.GetChildUnits("part")["width"]);
            Assert.Equal("ft", units.GetChildUnits("part")["length"]);
        }

        [Fact]
        public void ErrorCallbackReplacesAFailingValue()
        {
            var graph = DataSerializer.Deserialize<object>("{\"length\":\"long\"}");
            SerializationErrorHandler handler = (context, args) =>
            {
                // "long" cannot become a double. The handler supplies 2.0 and sets Handled, so
                // population goes on with that value.
                args.Value = 2.0;
                args.Handled = true;
            };

            Assert.Equal(2.0, DataProcessor.PopulateObject<Measured>(graph, null, handler).Length);
            // With no handler, the same graph throws SerializationException.
            Assert.Throws<SerializationException>(() => DataProcessor.PopulateObject<Measured>(graph));
        }

        [Fact]
        public void EnumIsReadByNameIgnoringCase()
        {
            var graph = DataSerializer.Deserialize<object>("{\"shape\":\"line\"}");

            // "line" in lower case still maps to Shape.Line.
            Assert.Equal(Shape.Line, DataProcessor.PopulateObject<Part>(graph).Shape);
        }

        private class UpperCaseSerializer : CustomSerializer
        {
            public override object Deserialize(object json, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context)
            {
                return ((string)json).ToUpperInvariant();
            }

            public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
            {
                // Goes through DataSerializer.Serialize, so the result is quoted and escaped JSON
                // text rather than the bare string.
                return DataSerializer.Serialize(((string)data).ToUpperInvariant());
            }

            /// <summary>
            /// Claims only string targets when reading, and only string values when writing, so the
            /// other members use the default serializers.
            /// </summary>
            public override bool CanRead(object value, Type t) { return t == typeof(string); }

            public override bool CanWrite(object value) { return value is string; }
        }

        [Fact]
        public void CustomSerializerPutFirstTakesPrecedence()
        {
            var settings = new SerializationSettings();
            // Inserted at index 0, so it is asked before the defaults. The label is upper-cased on
            // the way out and on the way in.
            settings.CustomSerializers.Insert(0, new UpperCaseSerializer());

            Assert.Equal("{\"label\":\"AB\",\"shape\":0}", DataProcessor.StoreObject(new Part { Label = "ab" }, settings));
            Assert.Equal("XY", DataProcessor.PopulateObject<Part>(DataSerializer.Deserialize<object>("{\"label\":\"xy\"}"), settings).Label);
        }
    }
}
