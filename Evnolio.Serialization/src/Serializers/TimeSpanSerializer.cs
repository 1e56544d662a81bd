/*
 * Reads TimeSpan targets by parsing the data's text form and writes TimeSpan values through
 * DataSerializer.
 */
using System;

namespace Evnolio.Serialization.Serializers
{
	class TimeSpanSerializer : CustomSerializer
	{
		public override object Deserialize(object data, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{
			log.Trace("Deserializing data to type {0} using serializer {1}", t.Name, GetType().Name);
			// Any data works if its ToString parses, for example "01:30:00" gives 90 minutes; text
			// that does not parse throws FormatException.
			return TimeSpan.Parse(data.ToString());
		}

		public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{
			log.Trace("Serializing data({0}) using serializer {1}", data.GetType(), GetType().Name);
			return DataSerializer.Serialize(data);
		}

		/// <summary>
		/// The data type is not checked.
		/// </summary>
		public override bool CanRead(object value, Type t)
		{ return t == typeof(TimeSpan); }

		public override bool CanWrite(object value)
		{ return value is TimeSpan; }
	}
}
