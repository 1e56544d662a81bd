/*
 * Public entry points that write a value to a string and read data into a typed object, supplying
 * default settings when none are given and passing the work to TypeSerializer or TypeDeserializer.
 * Any failure becomes a SerializationException, wrapping the original when needed. An error
 * handler sees it first and, by setting Handled, gets an empty string or default(T) instead of the
 * throw.
 */
using System;

namespace Evnolio.Serialization
{
	public static class DataProcessor
	{
		public static string StoreObject<T>(T value, SerializationErrorHandler onError = null, object context = null)
		{
			return StoreObject(value, null, onError, context);
		}

		public static string StoreObject<T>(T value, SerializationSettings settings, SerializationErrorHandler onError = null, object context = null)
		{
			try
			{
				if (settings == null)
					settings = new SerializationSettings();

				return TypeSerializer.SerializeValue(value, settings, onError, context);
			}
			catch (Exception e)
			{
				var error = e as SerializationException;
				if (error == null)
					error = new SerializationException(e.Message, e);

				if (onError != null)
				{
					// The handler receives the failing value as sender, with string as the
					// expected result type.
					var args = new SeriazationErrorArgs(error, value, typeof(string));
					onError.Invoke(value, args);

					if (args.Handled)
						return string.Empty;
				}

				throw error;
			}
		}

		public static T PopulateObject<T>(object data, SerializationErrorHandler onError = null, object context = null)
		{
			return PopulateObject<T>(data, null, onError, context);
		}

		public static T PopulateObject<T>(object data, SerializationSettings settings, SerializationErrorHandler onError = null, object context = null)
		{
			try
			{
				if (settings == null)
					settings = new SerializationSettings();

				return (T)TypeDeserializer.PopulateValue(data, typeof(T), null, settings, onError, context);
			}
			catch (Exception e)
			{
				var error = e as SerializationException;
				if (error == null)
					error = new SerializationException(e.Message, e);

				if (onError != null)
				{
					// A failed read has no partial result, so null is passed here and the raw data
					// goes as sender.
					var args = new SeriazationErrorArgs(error, null, typeof(T));
					onError.Invoke(data, args);

					if (args.Handled)
						return default(T);
				}

				throw error;
			}
		}
	}
}
