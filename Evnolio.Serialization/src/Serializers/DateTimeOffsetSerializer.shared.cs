/*
 * Passes DateTimeOffset values through: reading unboxes data that is already a DateTimeOffset when
 * that exact type is the target, and writing hands the value to DataSerializer, each direction
 * logging a trace line first.
 */
using System;

namespace Evnolio.Serialization.Serializers
{
	class DateTimeOffsetSerializer : CustomSerializer
	{
		public override object Deserialize(object data, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{
			log.Trace("Deserializing data to type {0} using serializer {1}", t.Name, GetType().Name);
			return (DateTimeOffset)data;
		}

		public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{
			log.Trace("Serializing data({0}) using serializer {1}", data.GetType(), GetType().Name);
			return DataSerializer.Serialize(data);
		}

		/// <summary>
		/// A DateTime target is not claimed here, even for DateTimeOffset data.
		/// </summary>
		public override bool CanRead(object value, Type t)
		{ return value is DateTimeOffset && t == typeof(DateTimeOffset); }

		public override bool CanWrite(object value)
		{ return value is DateTimeOffset; }
	}
}
