/*
 * Converts numeric data to numeric targets, with BigInteger data turned into a convertible form
 * first and the rest left to Convert, and writes numbers as invariant-culture text.
 */
using System;
using System.Globalization;
using System.Numerics;

namespace Evnolio.Serialization.Serializers
{
	class NumberSerializer : CustomSerializer
	{
		public override object Deserialize(object data, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{	
			if (data is BigInteger)
			{
				var bigVal = (BigInteger)data;

				if (t == typeof(BigInteger))
					return bigVal;

				// The explicit BigInteger casts throw OverflowException when the value is out of
				// range, for example a negative value cast to ulong.
				if (t == typeof(ulong))
					return (ulong)bigVal;
				
				if (t == typeof(decimal))
					return (decimal)bigVal;

				// BigInteger does not convert by ChangeType: floating targets take it as double,
				// the others as decimal, which overflows when the value does not fit.
				data = t == typeof(double) || t == typeof(float) ? (object)(double)bigVal : (decimal)bigVal;
			}

			if (t == typeof(ulong))
				return Convert.ToUInt64(data);

			// Any integer data widens through decimal, which holds every integer type.
			if (t == typeof(BigInteger))
				return new BigInteger(Convert.ToDecimal(data));

			// ChangeType throws OverflowException when the value does not fit, for example long
			// 300 to byte.
			return Convert.ChangeType(data, t);
		}

		public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{ 
			// A float uses its default invariant format with no round-trip check.
			if (data is float)
				return ((float)data).ToString(CultureInfo.InvariantCulture);
			if (data is double)
			{
				var dVal = (double)data;
				// Values within 1e293 of either double limit use the round-trip R format so the
				// text parses back; a rounded form like 1.79769313486232E+308 would exceed
				// double.MaxValue.
				if (dVal - double.MinValue < 1e293 || double.MaxValue - dVal < 1e293)
					return dVal.ToString("R", CultureInfo.InvariantCulture);
				return dVal.ToString(CultureInfo.InvariantCulture);
			}
			if (data is decimal)
				return ((decimal)data).ToString(CultureInfo.InvariantCulture);

			// Integers are written in the invariant culture too.
			return Convert.ToString(data, CultureInfo.InvariantCulture);
		}

		public override bool CanRead(object value, Type t)
		{
			// Integer targets accept only integer data, while float, double and decimal targets
			// accept either, so double data for an int target is not claimed.
			return (IsNumberType(t) && IsNumberValue(value))
				|| (IsFloatType(t) && (IsFloatValue(value) || IsNumberValue(value)));
		}

		public override bool CanWrite(object value)
		{
			return IsNumberValue(value) || IsFloatValue(value);
		}

		bool IsNumberType(Type t)
		{
			return t == typeof(sbyte) || t == typeof(byte)
				|| t == typeof(short) || t == typeof(ushort)
				|| t == typeof(int) || t == typeof(uint)
				|| t == typeof(long) || t == typeof(ulong)
				|| t == typeof(BigInteger);
		}

		bool IsFloatType(Type t)
		{
			return t == typeof(float) || t == typeof(double) || t == typeof(decimal);
		}

		bool IsNumberValue(object value)
		{
			return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong || value is BigInteger;
		}

		bool IsFloatValue(object value)
		{
			return value is float || value is double || value is decimal;
		}
	}
}
