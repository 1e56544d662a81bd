/*
 * Json.NET converter for [Flags] enums: it writes a value as an array naming each defined member
 * contained in it, and reads such an array back by OR-ing together the members whose names are
 * valid.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Evnolio.SDK.Serialization
{
	public class FlagEnumConverter : JsonConverter
	{
		public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Members are compared as int, so the enum's underlying type must be int. A zero
			// member matches every value: with None=0, A=1 and B=2, the value A|B gives
			// ["None","A","B"].
			var allTypes = Enum.GetValues (value.GetType ())
				.Cast<int> ()
				.Where(x => (x & (int)value) == x)
				.Select (x => Enum.ToObject (value.GetType (), x).ToString ())
				.ToArray ();
			serializer.Serialize (writer, allTypes);
		}

		public override object ReadJson  (JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;
			var listTypes = serializer.Deserialize<string[]>(reader);
			var validItems = Enum.GetNames (objectType);
			// Names must match exactly, including case, and unknown names are dropped. The result
			// is a boxed int, not the enum type, and an empty array gives 0.
			return listTypes
				.Where (x => validItems.Contains (x))
				.Select(x => Enum.Parse(objectType, x))
				.Aggregate(0, (current, value) => current | (int) value);
		}

		public override bool CanConvert (Type objectType)
		{
			return objectType.IsEnum && objectType.GetCustomAttributes(typeof(FlagsAttribute), false).Any();
		}
	}
}
