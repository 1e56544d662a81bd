/*
 * Handles bool values: reading unboxes data that is already a bool for a bool target, and writing
 * passes the value to DataSerializer; other data, such as the string "true", is not claimed.
 */
using System;

namespace Evnolio.Serialization.Serializers
{
	class BooleanSerializer : CustomSerializer
	{
		public override object Deserialize(object data, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{ return (bool)data; }

		public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{ return DataSerializer.Serialize(data); }

		public override bool CanRead(object value, Type t)
		{ return value is bool && t == typeof(bool); }

		public override bool CanWrite(object value)
		{ return value is bool; }
	}
}
