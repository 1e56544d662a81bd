/*
 * Converts between Guid values and text: reading parses string data for a Guid target, and writing
 * passes the Guid to DataSerializer.Serialize.
 */
using System;

namespace Evnolio.Serialization.Serializers
{
	class GuidSerializer : CustomSerializer
	{
		/// <summary>
		/// Assumes CanRead has confirmed string data; text not in a Guid format makes the Guid
		/// constructor throw FormatException.
		/// </summary>
		public override object Deserialize(object data, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{ return new Guid((string)data); }

		public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{ return DataSerializer.Serialize(data); }

		public override bool CanRead(object value, Type t)
		{ return t == typeof(Guid) && value is string; }

		public override bool CanWrite(object value)
		{ return value is Guid; }
	}
}
