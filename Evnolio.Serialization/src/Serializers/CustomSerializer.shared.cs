/*
 * Base contract for the type-specific serializers: CanRead and CanWrite decide whether one takes a
 * value, then Deserialize or Serialize converts it; both checks answer false unless overridden.
 */
using System;
using Evnolio.Logger;

namespace Evnolio.Serialization.Serializers
{
	public abstract class CustomSerializer
	{
		/// <summary>
		/// One static logger shared by every subclass.
		/// </summary>
		protected static readonly ILogger log = LogHelper.GetLogger("Serialization|Converters");

		/// <summary>
		/// Converts the given object to original type.
		/// </summary>
		public abstract object Deserialize(object json, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context);

		public abstract string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context);

		public virtual bool CanRead(object value, Type t)
		{ return false; }

		public virtual bool CanWrite(object value)
		{ return false; }
	}
}
