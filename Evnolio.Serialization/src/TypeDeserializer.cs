/*
 * Converts parsed JSON-like data, that is nested Dictionary<string, object> maps, lists and
 * scalars, into instances of a requested type by reflection. PopulateValue is the entry point and
 * dispatcher. It handles null, resolves units and offers the value to custom serializers. It then
 * routes to PopulateDictionary, PopulateArray, PopulateCollection or PopulateObject, and falls
 * back to Convert.ChangeType last. Each helper calls PopulateValue again for every element or
 * member, so conversion recurses through the whole tree, carrying the settings, error handler,
 * context and matching ObjectUnits node down. Failures become SerializationException, and an
 * optional handler may mark them handled and supply a substitute value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Evnolio.Serialization
{
    /// <summary>
    /// Holds no state of its own; everything travels through the parameters.
    /// </summary>
    internal static class TypeDeserializer
    {
        /// <summary>
        /// The order of checks matters: a custom serializer that accepts the value overrides every
        /// built-in path, and ChangeType is tried only after the dictionary, enumerable, object-map
        /// and assignability checks.
        /// </summary>
        internal static object PopulateValue(object value, Type objectType, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context = null)
        {
            if (value == null)
            {
                // Nullable<T> targets take null directly, reference types fall through to return
                // null, and only non-nullable value types raise an error.
                if (objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    return null;
                }
                if (objectType.IsValueType)
                {
                    var e = new SerializationException(
                                                    string.Format("Unable to convert null to {0}", objectType),
                                                    new ArgumentNullException());
                    // A handled error may supply a value, which is returned without a type check;
                    // without one the default of the value type is created, e.g. 0 for int.
                    if (onError != null)
                    {
                        var args = new SeriazationErrorArgs(e, value, objectType);
                        onError(null, args);
                        if (args.Handled)
                        {
                            if (args.Value != null)
                            {
                                return args.Value;
                            }
                            return Activator.CreateInstance(objectType);
                        }
                    }
                    throw e;
                }
                else
                    return null;
            }

            ObjectUnits localUnits = null;
            // Units come from the value itself when it carries them, otherwise from the caller's
            // node; with unit support off, localUnits stays null, so no nested member or custom
            // result gets units applied.
            if (settings.EnableUnitsSupport)
            {
                localUnits = UnitsParser.GetUnitsForObject(value);
                if(localUnits == null)
                    localUnits = units;
            }

            try
            {
                // The first custom serializer whose CanRead accepts the value and type wins; the
                // rest are not consulted.
                foreach (var cs in settings.CustomSerializers)
                {
                    if(cs.CanRead(value, objectType))
                    {
                        var o = cs.Deserialize(value, objectType, localUnits, settings, onError, context);
                        // Units are set on a custom result only if it implements IUnitfullClass,
                        // and only after Deserialize has returned it.
                        if (localUnits != null)
                        {
                            var unitObj = o as IUnitfullClass;
                            if (unitObj != null)
                            {
                                unitObj.Units = localUnits;
                                unitObj.ApplyUnits();
                            }
                        }
                        return o;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception raised in the try block is wrapped at this level, including one
                // from a nested PopulateValue run inside a custom serializer or from ApplyUnits.
                var ex = new SerializationException(
                    String.Format("Unable to Deserialize json to {0}. See inner exception for more details",
                                                        objectType.ToString()),
                    e);
                if (onError != null)
                {
                    var args = new SeriazationErrorArgs(ex.Message, ex, value, objectType);
                    onError(value, args);
                    if (args.Handled)
                    {
                        // The substitute is compared by reference; a different object is converted
                        // from scratch with the same units, while the same object would only reach
                        // the same failing path again, so that case throws.
                        if (args.Value != value)
                        {
                            return PopulateValue(args.Value, objectType, localUnits, settings, onError, context);
                        }
                        throw new SerializationException("Handler was set to true but Value was not modified. Deserialization can't be done.", ex);
                    }
                }
                throw ex;
            }
            // Dictionaries, and members declared as IDictionary<K,V>, are tested before
            // IEnumerable because every dictionary is also IEnumerable.
            if (typeof(IDictionary).IsAssignableFrom(objectType)
                || (objectType.IsInterface && objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
                return PopulateDictionary(value, objectType, localUnits, settings, onError, context);
            // Arrays need their rank and element type and take their own path; every other
            // enumerable target is filled as an IList.
            if (typeof(IEnumerable).IsAssignableFrom(objectType))
            {
                if (objectType.IsArray)
                    return PopulateArray(value, objectType, localUnits, settings, onError, context);
                else
                    return PopulateCollection(value, objectType, localUnits, settings, onError, context);
            }
            // A parsed object map becomes an instance of the target type, unless the target is
            // plain object, in which case the storage mode decides.
            if (value is Dictionary<string, object>)
            {
                // The Dictionary, IDictionary and Always modes all return the original map
                // unchanged.
                if (objectType != typeof(object))
                    return PopulateObject((value as Dictionary<string, object>), objectType, localUnits, settings, onError, context);
                else if (settings.StoreDictionaryToObject == SerializationSettings.StoreDictionaryMode.Dictionary)
                    return value as Dictionary<string, object>;
                else if (settings.StoreDictionaryToObject == SerializationSettings.StoreDictionaryMode.IDictionary
                    || settings.StoreDictionaryToObject == SerializationSettings.StoreDictionaryMode.Always)
                {
                    return value as Dictionary<string, object>;
                }
                // With any other mode the handler must resolve it; a handled error returns the
                // handler's value as it is, even null.
                var e = new SerializationException("In general, Json object can't be stored in field of object type. Please provide callback to handle this situation or use JsonTypeAttribute to specify exect type.", null);
                if (onError != null)
                {
                    var args = new SeriazationErrorArgs(e, value, objectType);
                    onError(null, args);
                    if (args.Handled)
                        return args.Value;
                }
                throw e;
            }
            // A value already of a compatible type, such as a string for a string or object
            // target, is returned as the same instance.
            if (objectType.IsAssignableFrom(value.GetType()))
                return value;
            object obj;
            try
            {
                // ChangeType covers numeric widening and narrowing and parsing from strings, to the
                // underlying type of a nullable target. An OverflowException, such as 300 into
                // byte, is not caught here and propagates.
                obj = Convert.ChangeType(value, Nullable.GetUnderlyingType(objectType) ?? objectType);
            }
            catch (InvalidCastException e)
            {
                // A handled conversion error keeps the substitute only if it fits the target;
                // otherwise it falls back to the type default, e.g. 0 for int, or to null for
                // reference types.
                var ex = new SerializationException(
                                        string.Format("Unable to convert {0} to {1}. No cast is available.",
                                                        value.ToString(), objectType.ToString()), e);
                if (onError != null)
                {
                    var args = new SeriazationErrorArgs(ex, value, objectType);
                    onError(null, args);
                    if (args.Handled)
                    {
                        if (args.Value != null && objectType.IsAssignableFrom(args.Value.GetType()))
                            return args.Value;
                        else if (objectType.IsValueType)
                            return Activator.CreateInstance(objectType);
                        else
                            return null;
                    }
                }
                throw ex;
            }
            catch (FormatException e)
            {
                // Follows the same fallback rules as the cast case, here for text that does not
                // parse, e.g. "abc" into int.
                var ex = new SerializationException(
                                    string.Format("Unable to convert {0} to {1}. Invalid format.",
                                                    value.ToString(), objectType.ToString()), e);
                if (onError != null)
                {
                    var args = new SeriazationErrorArgs(ex, value, objectType);
                    onError(null, args);
                    if (args.Handled)
                    {
                        if (args.Value != null && objectType.IsAssignableFrom(args.Value.GetType()))
                            return args.Value;
                        else if (objectType.IsValueType)
                            return Activator.CreateInstance(objectType);
                        else
                            return null;
                    }
                }
                throw ex;
            }
            return obj;
        }

        /// <summary>
        /// Builds an instance and fills each member whose name matches a data key; keys without a
        /// member are ignored here and gathered later by the extension member, if the type declares
        /// one.
        /// </summary>
        private static object PopulateObject(Dictionary<string, object> data, Type objectType, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context = null)
        {
            // Maps data keys to member info for this type and these settings; a lookup miss means
            // the key has no target member.
            var dictionaryObjectInfo = CachedTypeProcessor.GetTypeInfo(objectType, settings);
            var obj = default(object);


            // Types without a public parameterless constructor are created without running any
            // constructor, so their fields start zeroed and field initializers do not run.
            try
            {
                obj = Activator.CreateInstance(objectType);
            }
            catch (MissingMethodException )
            {
                obj = FormatterServices.GetUninitializedObject(objectType);
            }
            {
                foreach (var keyValuePair in data)
                {
                    CachedTypeProcessor.ExtendedMemberInfo info;
                    // DoNotStore members are skipped even when the key matches, and their keys
                    // also stay out of the extension dictionary because they are in the map.
                    if (dictionaryObjectInfo.TryGetValue(keyValuePair.Key, out info) && info.ShouldStrore != CachedTypeProcessor.ExtendedMemberInfo.StoreOption.DoNotStore)
                    {
                        PropertyInfo fromProperty = info.Info as PropertyInfo;
                        // GetSetMethod(true) also accepts non-public setters; a property with no
                        // setter at all is not a field either, so its value is dropped.
                        if (fromProperty != null && fromProperty.GetSetMethod(true) != null)
                        {
                            // Each member is converted against its own declared type and with the
                            // units child named by its key, so nested objects get their own units.
                            fromProperty.SetValue(obj, PopulateValue(keyValuePair.Value, fromProperty.PropertyType, UnitsParser.SafeGetChildUnits(units, keyValuePair.Key), settings, onError, context), null);
                            continue;
                        }
                        FieldInfo fromField = info.Info as FieldInfo;
                        if (fromField != null)
                        {
                            fromField.SetValue(obj, PopulateValue(keyValuePair.Value, fromField.FieldType, UnitsParser.SafeGetChildUnits(units, keyValuePair.Key), settings, onError, context));
                        }
                    }
                }
                CachedTypeProcessor.ExtendedMemberInfo extendedMemberInfo;
                // ExtMarker names the optional catch-all member, which receives a new
                // Dictionary<string, object> of the data keys the member map lacks; data {a, x}
                // for a type with member a gives {x}.
                if (dictionaryObjectInfo.TryGetValue(CachedTypeProcessor.ExtMarker, out extendedMemberInfo))
                {
                    PropertyInfo extensionProperty = extendedMemberInfo.Info as PropertyInfo;
                    // Unlike ordinary members, an extension property needs a public setter.
                    if (extensionProperty != null && extensionProperty.GetSetMethod() != null)
                    {
                        extensionProperty.SetValue(obj, data.Where(el => !dictionaryObjectInfo.ContainsKey(el.Key)).ToDictionary(key => key.Key, key => key.Value), null);
                    }

                    FieldInfo extensionField = extendedMemberInfo.Info as FieldInfo;
                    if (extensionField != null)
                    {
                        extensionField.SetValue(obj, data.Where(el => !dictionaryObjectInfo.ContainsKey(el.Key)).ToDictionary(key => key.Key, key => key.Value));
                    }
                }
            }
            
            // Units are applied only after every member is set, so ApplyUnits sees the populated
            // values.
            if (units != null)
            {
                var unitobj = obj as IUnitfullClass;
                if (unitobj != null)
                {
                    unitobj.Units = units;
                    unitobj.ApplyUnits();
                }
            }
            return obj;
        }

        /// <summary>
        /// Fills a dictionary target from a string-keyed map, converting each key to the key type
        /// and each value to the value type.
        /// </summary>
        private static object PopulateDictionary(object value, Type objectType, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context = null)
        {
            var dictionary = value as IDictionary<string, object>;
            // Input that is not a string-keyed map returns null when no handler takes it, rather
            // than throwing.
            if (dictionary == null)
            {
                if (onError != null)
                {
                    var args = new SeriazationErrorArgs(string.Format("Unable to convert {0} to {1}. Invalid format",
                                                            value.ToString(), objectType.ToString()), new InvalidCastException(), value, objectType);
                    onError(null, args);
                    if (args.Handled)
                    {
                        if (args.Value != null && objectType.IsAssignableFrom(args.Value.GetType()))
                            return args.Value;
                        else if (objectType.IsValueType)
                            return Activator.CreateInstance(objectType);
                        else
                            return null;
                    }
                }

                return null;
            }

            IDictionary obj = null;
            Type[] generics;
            // A non-generic target such as Hashtable is treated as string keys to object values.
            if (!objectType.IsGenericType)
                generics = new Type[] { typeof(string), typeof(object) };
            else
                generics = objectType.GetGenericArguments();
            // An interface cannot be instantiated, so IDictionary<K,V> becomes a Dictionary<K,V>;
            // a concrete type that does not implement non-generic IDictionary yields null.
            if (objectType.IsInterface)
                obj = Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(generics)) as IDictionary;
            else
                obj = Activator.CreateInstance(objectType) as IDictionary;

            if (obj == null)
                return null;

            // Keys are converted with this level's units and values with the child named by the
            // key; keys that convert to the same value, e.g. "1" and "01" into int, make
            // Dictionary's Add throw.
            foreach (KeyValuePair<string, object> keyValuePair in dictionary)
                obj.Add(PopulateValue(keyValuePair.Key, generics[0], units, settings, onError, context), PopulateValue(keyValuePair.Value, generics[1], UnitsParser.SafeGetChildUnits(units, keyValuePair.Key.ToString()), settings, onError, context));

            return obj;
        }

        /// <summary>
        /// Fills a list target, converting every item with the same units node rather than a child
        /// per index.
        /// </summary>
        private static object PopulateCollection(object value, Type objectType, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context = null)
        {

            Type itemType = null;
            IList list = null;
            // The first generic argument is taken as the item type, and object for non-generic
            // lists.
            if (objectType.IsGenericType)
                itemType = objectType.GetGenericArguments().FirstOrDefault();
            else
                itemType = typeof(object);

            // An interface target such as IList<T> or IEnumerable<T> becomes a List<T>; a concrete
            // type that is not an IList returns null.
            if (objectType.IsInterface)
                list = Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType)) as IList;
            else
                list = Activator.CreateInstance(objectType) as IList;

            if (list == null)
                return list;

            IEnumerable enumerable = value as IEnumerable;
            // A scalar where a list was expected becomes a one-item list.
            if (enumerable == null)
            {
                list.Add(PopulateValue(value, itemType, units, settings, onError, context));
                return list;
            }
            foreach (object data in enumerable)
                list.Add(PopulateValue(data, itemType, units, settings, onError, context));

            return list;
        }

        /// <summary>
        /// Builds arrays of rank 1 to 3 from nested lists, and returns null for any higher rank;
        /// sizes come from GetLength, so ragged input is sized by its longest row and shorter rows
        /// leave default elements.
        /// </summary>
        private static object PopulateArray(object value, Type objectType, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context = null)
        {
            Type elementType = objectType.GetElementType();
            IList data = value as IList;

            switch (objectType.GetArrayRank())
            {
                case 1:
                    // A scalar value gives a one-element array holding it, because GetLength
                    // returns 1 for a null list.
                    Array rank1 = Array.CreateInstance(elementType, GetLength(data, 1));

                    if (data == null)
                    {
                        if (rank1.GetLength(0) > 0)
                            rank1.SetValue(PopulateValue(value, elementType, units, settings, onError, context), 0);
                    }
                    else
                    {
                        for (int index = 0; index < data.Count; ++index)
                            rank1.SetValue(PopulateValue(data[index], elementType, units, settings, onError, context), index);
                    }
                    return rank1;
                case 2:

                    Array rank2 = Array.CreateInstance(elementType, GetLength(data, 1), GetLength(data, 2));
                    if (data == null)
                    {
                        if (rank2.GetLength(0) > 0 && rank2.GetLength(1) > 0)
                            rank2.SetValue(PopulateValue(value, elementType, units, settings, onError, context), 0, 0);
                        return rank2;
                    }
                    // A row that is not a list goes into column 0; data [5, 6] gives a 2x1 array
                    // with 5 at [0,0] and 6 at [1,0].
                    for (int index1 = 0; index1 < data.Count; ++index1)
                    {
                        IList data1 = data[index1] as IList;
                        if (data1 == null)
                        {
                            if (rank2.GetLength(1) > 0)
                                rank2.SetValue(PopulateValue(data[index1], elementType, units, settings, onError, context), index1, 0);
                        }
                        else
                        {
                            for (int index2 = 0; index2 < data1.Count; ++index2)
                                rank2.SetValue(PopulateValue(data1[index2], elementType, units, settings, onError, context), index1, index2);
                        }
                    }
                    return rank2;
                case 3:
                    Array rank3 = Array.CreateInstance(elementType, GetLength(data, 1), GetLength(data, 2), GetLength(data, 3));
                    if (data == null)
                    {
                        if (rank3.GetLength(0) > 0 && rank3.GetLength(1) > 0 && rank3.GetLength(2) > 0)
                            rank3.SetValue(PopulateValue(value, elementType, units, settings, onError, context), 0, 0, 0);
                        return rank3;
                    }
                    // Mirrors the rank-2 walk one level deeper: a scalar met at any depth lands at
                    // index 0 of the remaining dimensions.
                    for (int index1 = 0; index1 < data.Count; ++index1)
                    {
                        IList data1 = data[index1] as IList;
                        if (data1 == null)
                        {
                            if (rank3.GetLength(1) > 0 && rank3.GetLength(2) > 0)
                                rank3.SetValue(PopulateValue(data[index1], elementType, units, settings, onError, context), index1, 0, 0);
                        }
                        else
                        {
                            for (int index2 = 0; index2 < data1.Count; ++index2)
                            {
                                IList data2 = data1[index2] as IList;
                                if (data2 == null)
                                {
                                    if (rank3.GetLength(2) > 0)
                                        rank3.SetValue(PopulateValue(data1[index2], elementType, units, settings, onError, context), index1, index2, 0);
                                }
                                else
                                {
                                    for (int index3 = 0; index3 < data2.Count; ++index3)
                                        rank3.SetValue(PopulateValue(data2[index3], elementType, units, settings, onError, context), index1, index2, index3);
                                }
                            }
                        }
                    }
                    return rank3;
            }
            return null;
        }

        /// <summary>
        /// Returns the size of one dimension: rank 1 is the list's count, and deeper ranks take the
        /// largest size among the nested lists, so [[1,2,3],[4]] has a rank-2 length of 3.
        /// </summary>
        private static int GetLength(IList data, int rank)
        {
            if (rank == 0)
                return 0;
            int length = 1;
            // A null list, which stands for a scalar value, counts as length 1 in every dimension.
            if (data != null)
            {
                if (rank == 1)
                    length = data.Count;
                else if (data.OfType<IList>().Any<IList>())
                {
                    length = data.OfType<IList>().Max<IList>((el => GetLength(el, rank - 1)));
                }
                else if (data.Count == 0 || data[0] == null)
                    length = 0;
            }
            // A list of scalars has length 1 in deeper dimensions, but 0 when it is empty or its
            // first element is null; [null, 6] at rank 2 gives 0 columns, so no element is stored.
            return length;
        }
    }
}
