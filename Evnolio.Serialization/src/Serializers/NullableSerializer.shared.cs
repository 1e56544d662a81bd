/*
 * Reads Nullable<T> targets by populating the underlying type and converting the result through an
 * implicit operator to the nullable type; writing is not supported.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Evnolio.Serialization.Serializers
{
	class NullableSerializer : CustomSerializer
	{
		public override object Deserialize(object data, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{
			log.Trace("Deserializing data to type {0} using serializer {1}", t.Name, GetType().Name);
			// The inner value is populated without units or context.
			var result = TypeDeserializer.PopulateValue(data, t.GetGenericArguments()[0], null, settings, onError, null);

			var type = result.GetType();
			// Nullable<T> declares an implicit operator from T, so this usually matches; the
			// second search tries the populated value's own type, and null is returned when
			// neither has one.
			var implicitOperator = t.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(mi => mi.Name == "op_Implicit" && mi.ReturnType == t && mi.GetParameters().First().ParameterType == type);
			if (implicitOperator == null)
				implicitOperator = type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(mi => mi.Name == "op_Implicit" && mi.ReturnType == t && mi.GetParameters().First().ParameterType == type);
			if (implicitOperator == null)
				return null;

			// Invoke boxes the nullable result, which gives the plain underlying value.
			return implicitOperator.Invoke(null, new object[] { result });
		}

		public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{
			throw new NotSupportedException();
		}

		public override bool CanRead(object value, Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
		}

		public override bool CanWrite(object value)
		{
			return false;
		}
	}
}
