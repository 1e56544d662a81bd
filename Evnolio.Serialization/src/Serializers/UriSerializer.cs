/*
 * Reads Uri targets from string data and writes Uri values through DataSerializer.
 */
using System;

namespace Evnolio.Serialization.Serializers
{
	class UriSerializer : CustomSerializer
	{
		/// <summary>
		/// This constructor needs an absolute URI, so relative text such as "a/b" throws
		/// UriFormatException.
		/// </summary>
		public override object Deserialize(object data, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{ return new Uri((string)data); }

		public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{ return DataSerializer.Serialize(data); }

		public override bool CanRead(object value, Type t)
		{ return t == typeof(Uri) && value is string; }

		public override bool CanWrite(object value)
		{ return value is Uri; }
	}
}
