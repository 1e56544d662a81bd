/*
 * Maps char to a one-character string and back: reading takes the first character of string data,
 * and writing passes the char to DataSerializer.
 */
using System;

namespace Evnolio.Serialization.Serializers
{
	class CharSerializer : CustomSerializer
	{
		public override object Deserialize(object data, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{ 
			var value = (string)data;
			return value[0];
		}

		public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{ return DataSerializer.Serialize(data); }

		/// <summary>
		/// The length check makes index 0 safe in Deserialize and rejects empty or longer strings.
		/// </summary>
		public override bool CanRead(object value, Type t)
		{ return t == typeof(char) && value is string && ((string)value).Length == 1; }

		public override bool CanWrite(object value)
		{ return value is char; }
	}
}
