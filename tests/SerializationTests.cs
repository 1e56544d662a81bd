using System;
using System.Collections.Generic;
using Evnolio.Serialization;
using Evnolio.Serialization.Serializers;
using Xunit;

namespace Evnolio.Tests
{
    public class SerializationTests
    {
        public enum Shape { Point, Line }

        public class Part
        {
            [JsonProperty("label")] public string Label;
            [JsonProperty("shape")] public Shape Shape;
        }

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

        private static SerializationSettings UnitSettings()
        {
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
            Assert.Equal(new object[] { 1L, 2.5, null, true }, list);
            Assert.IsType<System.Numerics.BigInteger>(graph["big"]);
            Assert.Equal(new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.FromHours(1)), graph["when"]);
        }

        [Fact]
        public void ErrorCallbackReplacesAFailingValue()
        {
            var graph = DataSerializer.Deserialize<object>("{\"length\":\"long\"}");
            SerializationErrorHandler handler = (context, args) =>
            {
                args.Value = 2.0;
                args.Handled = true;
            };

            Assert.Equal(2.0, DataProcessor.PopulateObject<Measured>(graph, null, handler).Length);
            Assert.Throws<SerializationException>(() => DataProcessor.PopulateObject<Measured>(graph));
        }

        [Fact]
        public void EnumIsReadByNameIgnoringCase()
        {
            var graph = DataSerializer.Deserialize<object>("{\"shape\":\"line\"}");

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
                return DataSerializer.Serialize(((string)data).ToUpperInvariant());
            }

            public override bool CanRead(object value, Type t) { return t == typeof(string); }

            public override bool CanWrite(object value) { return value is string; }
        }

        [Fact]
        public void CustomSerializerPutFirstTakesPrecedence()
        {
            var settings = new SerializationSettings();
            settings.CustomSerializers.Insert(0, new UpperCaseSerializer());

            Assert.Equal("{\"label\":\"AB\",\"shape\":0}", DataProcessor.StoreObject(new Part { Label = "ab" }, settings));
            Assert.Equal("XY", DataProcessor.PopulateObject<Part>(DataSerializer.Deserialize<object>("{\"label\":\"xy\"}"), settings).Label);
        }
    }
}
