/*
 * Reads DateTime targets from DateTimeOffset data and writes DateTime values through
 * DataSerializer.
 */
using System;

namespace Evnolio.Serialization.Serializers
{
	class DateTimeSerializer : CustomSerializer
	{
		public override object Deserialize(object data, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{
			log.Trace("Deserializing data to type {0} using serializer {1}", t.Name, GetType().Name);
			// LocalDateTime shifts to the machine's time zone, so 12:00+02:00 read on a UTC
			// machine gives 10:00 with Kind Local.
			return ((DateTimeOffset)data).LocalDateTime;
		}

		public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{
			log.Trace("Serializing data({0}) using serializer {1}", data.GetType(), GetType().Name);
			return DataSerializer.Serialize(data);
		}

		/// <summary>
		/// Data must already be a DateTimeOffset; strings are not claimed.
		/// </summary>
		public override bool CanRead(object value, Type t)
		{ return value is DateTimeOffset && t == typeof(DateTime); }

		public override bool CanWrite(object value)
		{ return value is DateTime; }
	}
}
