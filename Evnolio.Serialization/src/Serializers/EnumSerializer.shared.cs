/*
 * Reads any enum target from an integer, a name, or an array of names, and writes enum values
 * through DataSerializer.
 */
using System;
using System.Collections;
using System.Linq;

namespace Evnolio.Serialization.Serializers
{
	class EnumSerializer : CustomSerializer
	{
		public override object Deserialize(object data, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{
			log.Trace("Deserializing data to type {0} using serializer {1}", t.Name, GetType().Name);
			var validItems = Enum.GetNames(t);
			// An enum with no members gives a boxed int 0, not a value of the enum type.
			if (!validItems.Any())
				return 0;

			// Numbers are not checked against the defined members, so 7 yields that value even if
			// no member has it.
			if (data is int)
				return Enum.ToObject(t, (int)data);
			else if (data is long)
				return Enum.ToObject(t, (long)data);
			else if (data is string)
			{
				var strValue = (string)data;
				// Names match ignoring case under the current culture; an unmatched string falls
				// through to the first name below.
				if (validItems.Any(el => el.Equals(strValue, StringComparison.CurrentCultureIgnoreCase)))
					return Enum.Parse(t, strValue, true);
			}
			else if (data is object[])
			{
				var stringValues = (data as IEnumerable).OfType<string>();
				// Array input combines the exactly matching names as flags, for example A=1 and
				// C=4 give 5. Non-string items and unmatched names are ignored, and the result is
				// a value of the enum.
				var items = stringValues.Where(x => validItems.Contains(x)).Select(x => Convert.ToInt64(Enum.Parse(t, x)));
				return Enum.ToObject(t, items.Aggregate(0L, (current, el) => current | el));
			}

			// Fallback for unmatched strings and other data: the first name GetNames lists, which
			// is ordered by the members' values.
			return Enum.Parse(t, validItems.First(), true);
		}

		public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{
			log.Trace("Serializing data({0}) using serializer {1}", data.GetType(), GetType().Name);
			return DataSerializer.Serialize(data);
		}

		public override bool CanRead(object value, Type t)
		{ return t.IsEnum; }

		public override bool CanWrite(object value)
		{ return value.GetType().IsEnum; }
	}
}
