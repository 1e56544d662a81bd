/*
 * Reads string targets with an as-cast, so data that is not a string becomes null, and writes
 * strings through DataSerializer.
 */
using System;

namespace Evnolio.Serialization.Serializers
{
	class StringSerializer : CustomSerializer
	{
		public override object Deserialize(object data, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{ return data as string; }

		public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{ return DataSerializer.Serialize(data); }

		/// <summary>
		/// Every string target is claimed, whatever the data type.
		/// </summary>
		public override bool CanRead(object value, Type t)
		{ return t == typeof(string); }

		public override bool CanWrite(object value)
		{ return value is string; }
	}
}
