/*
 * Turns an object graph into JSON-style text by recursive dispatch. SerializeValue is the hub: it
 * writes null directly and offers the value to the custom serializers in order. Otherwise it
 * routes dictionaries, arrays, other enumerables and plain objects to their writers, which call
 * SerializeValue again for each element, key or member value. SerializeObject takes its member
 * list and store flags from CachedTypeProcessor, while settings, error handler and context pass
 * unchanged through every level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Evnolio.Serialization
{
    internal static class TypeSerializer
    {
        internal static string SerializeValue(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
        {
            if (data == null)
            {
                return "null";
            }

            try
            {
                // The first serializer whose CanWrite accepts the value wins, so the order of
                // CustomSerializers sets precedence. Only exceptions from CanWrite or Serialize
                // are caught below; failures in the built-in writers propagate unchanged.
                foreach (var serializer in settings.CustomSerializers)
                {
                    if (serializer.CanWrite(data))
                    {
                        return serializer.Serialize(data, settings, onError, context);
                    }
                }
            }
            catch (Exception ex)
            {
                SerializationException error = new SerializationException(string.Format("Unable to serialize {0}. See inner exception for more details", data.GetType()), ex);
                if (onError != null)
                {
                    SeriazationErrorArgs args = new SeriazationErrorArgs(error.Message, error, data, typeof(string));
                    onError(data, args);
                    // A handler recovers by setting Handled and supplying a new Value, which goes
                    // back through SerializeValue, so a null replacement gives "null". The != on
                    // object compares references, so handing back the same instance throws.
                    if (args.Handled)
                    {
                        if (args.Value != data)
                        {
                            return SerializeValue(args.Value, settings, onError, context);
                        }
                        else
                        {
                            throw new SerializationException("Handler was set to true but Value was not modified. Serialization can't be done.", error);
                        }
                    }
                }

                // With no handler, or one that left Handled false, the wrapped exception is thrown
                // with the original as its inner exception.
                throw error;
            }

            // IDictionary is tested before IEnumerable because every IDictionary is also
            // enumerable. A string is IEnumerable and not an array, so unless a custom serializer
            // claims it, SerializeCollection writes it.
            if (data is IDictionary)
            {
                return SerializeDictionary(data as IDictionary, settings, onError, context);
            }
            else if (data is IEnumerable)
            {
                if (data.GetType().IsArray)
                {
                    return SerializeArray(data as Array, settings, onError, context);
                }

                if (data is IEnumerable<DictionaryEntry>)
                {
                    return SerializeDictionary(data as IEnumerable<DictionaryEntry>, settings, onError, context);
                }

                return SerializeCollection(data as IEnumerable, settings, onError, context);
            }

            return SerializeObject(data, settings, onError, context);
        }

        private static string SerializeCollection(IEnumerable data, SerializationSettings settings, SerializationErrorHandler onError, object context)
        {
            StringBuilder returnValue = new StringBuilder();
            returnValue.Append("[");
            foreach (var item in data)
            {
                // The builder holds only "[" until an item is added, so a length above one means a
                // separator is due; items a, b give [a,b], and an empty sequence gives [].
                if (returnValue.Length > 1)
                {
                    returnValue.Append(",");
                }

                returnValue.Append(SerializeValue(item, settings, onError, context));
            }

            returnValue.Append("]");
            return returnValue.ToString();
        }

        private static string SerializeArray(Array data, SerializationSettings settings, SerializationErrorHandler onError, object context)
        {
            // Rank 1 arrays go through the plain collection path; higher ranks become nested
            // arrays, one level per dimension.
            if (data.Rank == 1)
            {
                return SerializeCollection(data, settings, onError, context);
            }

            if (data.Rank > 2)
            {
                return SerializeArrayDimension(data, new int[data.Rank], 0, settings, onError, context);
            }

            StringBuilder returnValue = new StringBuilder();
            // Only rank 2 gets here. The loops run from each dimension's lower to upper bound, so
            // non-zero-based arrays work; a 2 by 3 array holding a to f gives [[a,b,c],[d,e,f]],
            // with rows taken along the first index.
            if (data.Rank == 2)
            {
                returnValue.Append("[");
                for (int x = data.GetLowerBound(0); x <= data.GetUpperBound(0); x++)
                {
                    if (x != data.GetLowerBound(0))
                    {
                        returnValue.Append(",");
                    }

                    returnValue.Append("[");
                    for (int y = data.GetLowerBound(1); y <= data.GetUpperBound(1); y++)
                    {
                        if (y != data.GetLowerBound(1))
                        {
                            returnValue.Append(",");
                        }

                        returnValue.Append(SerializeValue(data.GetValue(x, y), settings, onError, context));
                    }

                    returnValue.Append("]");
                }
            }

            returnValue.Append("]");
            return returnValue.ToString();
        }

        private static string SerializeArrayDimension(Array data, int[] indices, int dimension, SerializationSettings settings, SerializationErrorHandler onError, object context)
        {
            if (dimension == data.Rank)
            {
                return SerializeValue(data.GetValue(indices), settings, onError, context);
            }

            var items = new List<string>();
            // The loop counter lives in the shared indices array, so deeper calls read the index
            // fixed here, and each level resets its own slot on entry; an empty dimension gives
            // []. For shape 2x1x2 holding a to d, this yields [[[a,b]],[[c,d]]].
            for (indices[dimension] = data.GetLowerBound(dimension); indices[dimension] <= data.GetUpperBound(dimension); indices[dimension]++)
            {
                items.Add(SerializeArrayDimension(data, indices, dimension + 1, settings, onError, context));
            }

            return "[" + string.Join(",", items) + "]";
        }

        /// <summary>
        /// When isExtensionDictionary is true, the braces are left off and the builder starts
        /// empty, so the entries can be spliced into the enclosing object; a null dictionary then
        /// yields an empty string, and {} otherwise.
        /// </summary>
        private static string SerializeDictionary(IEnumerable data, SerializationSettings settings, SerializationErrorHandler onError, object context, bool isExtensionDictionary = false)
        {
            // a Dictionary is a list of key-value pairs
            StringBuilder returnValue = new StringBuilder();
            if (!isExtensionDictionary)
            {
                returnValue.Append("{");
            }

            if (data != null)
            {
                var enumerator = data.GetEnumerator();
                // A generic dictionary's non-generic IEnumerable enumerator yields KeyValuePair
                // values, which the DictionaryEntry test below would skip; the IDictionary
                // enumerator yields DictionaryEntry items instead.
                if (data is IDictionary)
                {
                    enumerator = (data as IDictionary).GetEnumerator();
                }

                while (enumerator.MoveNext())
                {
                    // A length above one means an entry already follows the opening brace or, in
                    // the brace-less form, that one entry exists.
                    if (returnValue.Length > 1)
                    {
                        returnValue.Append(",");
                    }

                    if (enumerator.Current is DictionaryEntry)
                    {
                        var curr = (DictionaryEntry)enumerator.Current;
                        // Keys pass through SerializeValue like values, so their quoting comes
                        // from the same dispatch.
                        returnValue.Append(string.Format("{0}:{1}", SerializeValue(curr.Key, settings, onError, context), SerializeValue(curr.Value, settings, onError, context)));
                    }
                }
            }

            if (!isExtensionDictionary)
            {
                returnValue.Append("}");
            }

            return returnValue.ToString();
        }

        private static string SerializeObject(object data, SerializationSettings settings, SerializationErrorHandler onError, object context)
        {
            // get a list of properties and fields (and use DataMemberAttribute if settings require it)
            var memberInfos = CachedTypeProcessor.GetTypeInfo(data.GetType(), settings);
            StringBuilder returnValue = new StringBuilder();
            returnValue.Append("{");
            foreach (var item in memberInfos)
            {
                if (item.Value.IsExtDictionary)
                {
                    // ExtensionMemberData
                    Dictionary<string, object> dict = null;
                    // The extension member must hold a Dictionary<string, object>; another type, a
                    // null value or a property without a public getter leaves dict null, which
                    // writes nothing.
                    FieldInfo fieldInfo = item.Value.Info as FieldInfo;
                    if (fieldInfo != null)
                    {
                        dict = fieldInfo.GetValue(data) as Dictionary<string, object>;
                    }

                    PropertyInfo propInfo = item.Value.Info as PropertyInfo;
                    if (propInfo != null && (propInfo.GetGetMethod()) != null)
                    {
                        dict = propInfo.GetValue(data, null) as Dictionary<string, object>;
                    }

                    string extData = SerializeDictionary(dict, settings, onError, context, true);
                    // A comma goes in only when something already follows the opening brace and
                    // the extension data wrote at least one entry.
                    if (returnValue.Length != 1 && extData.Length > 0)
                    {
                        returnValue.Append(",");
                    }

                    returnValue.Append(extData);
                }
                else if (item.Value.ShouldStrore != CachedTypeProcessor.ExtendedMemberInfo.StoreOption.DoNotStore)
                {
                    FieldInfo fieldInfo = item.Value.Info as FieldInfo;
                    if (fieldInfo != null)
                    {
                        var val = fieldInfo.GetValue(data);
                        // IgnoreNull members whose value is null are left out, key included.
                        if (item.Value.ShouldStrore == CachedTypeProcessor.ExtendedMemberInfo.StoreOption.IgnoreNull && val == null)
                        {
                            continue;
                        }

                        if (returnValue.Length != 1)
                        {
                            returnValue.Append(",");
                        }

                        // The cache key is written verbatim in quotes, so a JsonProperty or
                        // DataMember name replaces the member's own name here.
                        returnValue.Append(string.Format("\"{0}\":{1}", item.Key, SerializeValue(val, settings, onError, context)));
                    }

                    PropertyInfo propInfo = item.Value.Info as PropertyInfo;
                    // Only a public getter lets a property be read; properties cached for a public
                    // setter alone are passed over.
                    if (propInfo != null && (propInfo.GetGetMethod()) != null)
                    {
                        var val = propInfo.GetValue(data, null);
                        if (!(item.Value.ShouldStrore == CachedTypeProcessor.ExtendedMemberInfo.StoreOption.IgnoreNull && val == null))
                        {
                            if (returnValue.Length != 1)
                            {
                                returnValue.Append(",");
                            }

                            returnValue.Append(string.Format("\"{0}\":{1}", item.Key, SerializeValue(val, settings, onError, context)));
                        }
                    }
                }
            }

            returnValue.Append("}");

            return returnValue.ToString();
        }
    }
}
