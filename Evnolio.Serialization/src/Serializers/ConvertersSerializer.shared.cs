/*
 * Adapts application types through converter types found by reflection. GetConverter asks each
 * listed type's static CanConvert with the data and target type, and the first to return true is
 * used for reading and writing. Reading populates the converter from the data, or for a composite
 * converter populates its base type and hands it to a new converter instance, then calls
 * GetEvnolioObject to produce the result. Writing creates a converter, gives it the object with
 * SetEvnolioObject, and serializes either the converter or, for a composite, its
 * GetSerializationObject result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evnolio.Serialization.Serializers
{
	public class ConvertersSerializer : CustomSerializer
	{
		/// <summary>
		/// Stays null when the constructor gets null, which makes CanRead and CanWrite false;
		/// ToArray enumerates the source once so later lookups work on a fixed list.
		/// </summary>
		readonly IEnumerable<Type> converters;

		public ConvertersSerializer(IEnumerable<Type> typeConverters)
		{
			log.Debug("Creating ConvertersSerializer using provided list of converters.");
			if (typeConverters != null)
			{
				converters = typeConverters.ToArray();
				log.Trace("Added {0} converters.", converters.Count());
			}
		}

		public override object Deserialize(object data, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{
			// Repeats the lookup that CanRead made, so the same first match is found as long as
			// CanConvert answers the same way.
			var converterType = GetConverter(data, t);
			if (converterType == null)
				throw new SerializationException("Unable to found converter for deserialization but CanConvert return true. Looks like converter list is corrupted.");

			log.Debug("Deserializing data to type {0} using converter {1}", t.Name, converterType.Name);

			var converterInterface = converterType.GetInterfaces().FirstOrDefault(el => el.IsGenericType && el.GetGenericTypeDefinition() == typeof(IConverter<>));

			// The IConverter<> argument is the application type the converter yields; the target
			// must accept it, for example an interface that type implements.
			if (converterInterface != null && t.IsAssignableFrom(converterInterface.GetGenericArguments()[0]))
			{
				object convertedValue = null;

				var compositeInterface = converterType.GetInterfaces().FirstOrDefault(el => el.IsGenericType && el.GetGenericTypeDefinition() == typeof(ICompositeConverter<>));
				if (compositeInterface != null)
				{
					var baseType = compositeInterface.GetGenericArguments()[0];

					log.Trace("Converter {0} is composite converter. It requeres {1} as input type.",
						converterType.Name,
						baseType.Name);

					// The base type is populated without units; units are applied to the converter
					// afterwards, and only when it implements IUnitfullClass.
					var baseTypeInstance = TypeDeserializer.PopulateValue(data, baseType, null, settings, onError, context);
					log.Trace("Creating instance of converter {0}.", converterType.Name);
					convertedValue = Activator.CreateInstance(converterType);

					log.Trace("Calling SetSerializationObject.", converterType.Name);
					compositeInterface.GetMethod("SetSerializationObject").Invoke(convertedValue, new object[] { baseTypeInstance });

					if (units != null)
					{
						log.Trace("Units are found. Applying units...", converterType.Name);
						var uinitObject = convertedValue as IUnitfullClass;
						if (uinitObject != null)
						{
							uinitObject.Units = units;
							uinitObject.ApplyUnits();
						}
					}
				}
				else
					convertedValue = TypeDeserializer.PopulateValue(data, converterType, units, settings, onError, context);

				log.Trace("Calling GetEvnolioObject and returning result", converterType.Name);
				// GetEvnolioObject turns the populated converter back into the application object.
				return converterType.GetMethod("GetEvnolioObject").Invoke(convertedValue, new object[] { context });
			}
			else if (t.IsAssignableFrom(converterType))
			{
				// Reached when the converter has no IConverter<> result that fits t but t accepts
				// the converter type, such as a base class; the populated converter is returned
				// without calling GetEvnolioObject.
				log.Trace("Expected type is converter type. Populating values and returning...", converterType.Name);
				return TypeDeserializer.PopulateValue(data, converterType, units, settings, onError, context);
			}
			else
				throw new SerializationException(string.Format("Unable to convert value to type {0} using converter {1}. No cast is avaible", t.Name, converterType.Name));
		}

		public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
		{
			var converterType = GetConverter(data, data.GetType());
			if (converterType == null)
				throw new SerializationException("Unable to found converter for deserialization but CanConvert return true. Looks like converter list is corrupted.");

			var converterInterface = converterType.GetInterfaces().FirstOrDefault(el => el.IsGenericType && el.GetGenericTypeDefinition() == typeof(IConverter<>));

			log.Debug("Serializing data({0}) using converter {1}", data.GetType(), converterType.Name);
			log.Trace("Creating instance of converter {0}.", converterType.Name);
			var converter = Activator.CreateInstance(converterType);
			log.Trace("Calling SetEvnolioObject.", converterType.Name);
			converterType.GetMethod("SetEvnolioObject").Invoke(converter, new object[] { data, context });

			// For a composite converter the serialization object replaces the converter as what
			// gets written.
			if (converterType.GetInterfaces().Any(el => el.IsGenericType && el.GetGenericTypeDefinition() == typeof(ICompositeConverter<>)))
			{
				log.Trace("Converter is compositeConverter. Returning result of GetSerializationObject.", converterType.Name);
				return TypeSerializer.SerializeValue(converterType.GetMethod("GetSerializationObject").Invoke(converter, null), settings, onError, context);
			}

			log.Trace("Serializing converter and returning result.", converterType.Name);
			return TypeSerializer.SerializeValue(converter, settings, onError, context);
		}

		public override bool CanRead(object value, Type t)
		{
			return GetConverter(value, t) != null;
		}

		public override bool CanWrite(object value)
		{
			return GetConverter(value, value.GetType()) != null;
		}

		/// <summary>
		/// Returns null for a null assembly; otherwise every type implementing IConverter&lt;&gt;
		/// or ICompositeConverter&lt;&gt;, with types whose interfaces cannot be read logged and
		/// skipped. An exception from GetTypes itself is not caught here.
		/// </summary>
		public static IEnumerable<Type> CollectConverters(Assembly assembly)
		{
			if (assembly == null)
				return null;

			log.Debug("Collecting converters for assembly {0}", assembly.FullName);
			var result = new List<Type>();

			foreach (var type in assembly.GetTypes())
			{
				try
				{
					if (type.GetInterfaces().Any(el => el.IsGenericType && (el.GetGenericTypeDefinition() == typeof(IConverter<>) || el.GetGenericTypeDefinition() == typeof(ICompositeConverter<>))))
					{
						log.Trace("Found convertor: {0}", type.FullName);
						result.Add(type);
					}
				}
				catch (Exception e)
				{
					log.Warn("Unable to process type {0}. See Trace messages for more details.", type.FullName);
					log.Trace(e);
				}
			}

			log.Debug("Collecting finished. Found {0} converters", result.Count);
			return result;
		}

		Type GetConverter(object data, Type resultType)
		{
			if (converters == null)
				return null;

			// Types equal to the requested type are skipped, so populating a converter type itself
			// never selects that same converter.
			foreach (var converter in converters.Where(el => el != resultType))
			{
				try
				{
					// CanConvert is invoked as a static method; a missing method or a throwing
					// call skips the converter, and any result other than true counts as false, so
					// list order decides between matches.
					var method = converter.GetMethod("CanConvert");
					var canConvert = method.Invoke(null, new object[] { data, resultType }) as bool?;
					if (canConvert == true)
						return converter;
				}
				catch (Exception e)
				{
					log.Trace("CanConvert throw exception. Conveter {0} is skiped. It is ok to ignore this message and following exception details.", converter.Name);
					log.Trace(e);
				}
			}

			return null;
		}
	}
}
