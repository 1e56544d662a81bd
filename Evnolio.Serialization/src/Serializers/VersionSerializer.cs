/*
 * Reads Version targets from the text form of any data and writes Version values as their string
 * form.
 */
using System;

namespace Evnolio.Serialization.Serializers
{
	class VersionSerializer : CustomSerializer
	{
		public override object Deserialize(object data, Type t, ObjectUnits units, SerializationSettings setting, SerializationErrorHandler onError, object context)
		{
			log.Trace("Deserializing data to type {0} using serializer {1}", t.Name, GetType().Name);
			var strVal = data.ToString();
			// Empty text gives null instead of a Version.
			if (string.IsNullOrEmpty(strVal))
				return null;

			// Version needs at least major and minor parts, so a bare "3" becomes "3.0".
			if (!strVal.Contains("."))
				strVal += ".0";

			return new Version(strVal);
		}

		public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{
			log.Trace("Serializing data({0}) using serializer {1}", data.GetType(), GetType().Name);
			// For example, version 1.2.3 is written as the string "1.2.3".
			return DataSerializer.Serialize(data.ToString());
		}

		public override bool CanRead(object value, Type t)
		{ return t == typeof(Version); }

		public override bool CanWrite(object value)
		{ return value is Version; }
	}
}
