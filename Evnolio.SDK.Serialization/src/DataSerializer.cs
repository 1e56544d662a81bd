/*
 * Converts between JSON text and objects in both directions, choosing for each value between
 * Json.NET and converter types found by AssembliesLoader. The untyped Deserialize parses the text
 * once and branches on its shape: arrays recurse item by item, objects are routed by a type field,
 * and scalars by their runtime type name. The typed path is driven by the requested Type instead:
 * strings, then arrays, dictionaries and lists, then converters, then Json.NET with the type's own
 * JsonConverter attributes. Serialize writes strings, dictionaries and collections itself,
 * recursing into each element, and sends other objects to converters. An IEvnolioSerializer works
 * on raw text, while an IEvnolioConverter maps between EvnolioObject and SerializationObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evnolio.SDK.Serialization.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvnolioLogger = Evnolio.SDK.Logger.EvnolioLogger;

namespace Evnolio.SDK.Serialization
{
    public static class DataSerializer
    {
        /// <summary>
        /// One logger for the whole class, shared by every call and every recursion.
        /// </summary>
        private static readonly EvnolioLogger log = new EvnolioLogger("Serialization");
        /// <summary>
        /// Deserialize Json string to objects. 
        /// </summary>
        /// <param name="Json">Json string</param>
        /// <returns>Object or collcetion of objects</returns> 
        /// <exception cref="Exceptions.TypeConverterException"></exception>
        public static object Deserialize(string Json)
        {
            try
            {
                log.Trace("Deserializing Json: \"{0}\"", Json);
                // Parsing without a target type gives a JArray for an array, a JObject for an
                // object, or a plain CLR value for a scalar, such as a long for "42" or a string
                // for "\"abc\"".
                var res = JsonConvert.DeserializeObject(Json);

                if (res == null)
                {
                    //empty result or can be null in case "null" string 
                    log.Info("Deserialization finished. Type: {0} Value: {1}, ", null, null);
                    return null;
                }

                if (res is JArray)
                {
                    log.Info("Json contains array. Deserializing array items...");
                    // Each item is written back to JSON text and run through this same method, so
                    // an object inside the array still gets its type-field lookup. For example,
                    // "[1,[2,3]]" gives a two-item list whose second item is itself a two-item
                    // List<object>.
                    var list = new List<object>();

                    foreach (var jToken in res as JArray)
                    {
                        list.Add(Deserialize(JsonConvert.SerializeObject(jToken)));
                    }


                    // An empty array skips this log and still returns an empty list.
                    if (list.Any())
                    {
                        log.Info("Deserialization finished. Type:List<{0}>,  Count: {1}", list.GetType().GetGenericArguments()[0].Name,
                            list.Count);
                    }

                    return list;
                }

                if (res is JObject)
                {
                    log.Info("Json contains Object. Deserializing...");

                    var jObject = res as JObject;
                    log.Debug("Getting {0} field value...", Resources.TypeKeyName);
                    JToken jToken;

                    // The value of the field named by Resources.TypeKeyName, taken as text, is the
                    // key for the converter lookup. Without that field the input text is returned
                    // unchanged as a string.
                    if (jObject.TryGetValue(Resources.TypeKeyName, out jToken))
                    {
                        log.Debug("Object type is {0}. Getting converters..", jToken.ToString());
                        Type type = AssembliesLoader.GetConverterType(jToken.ToString());

                        // When no converter type is registered for the name, control leaves this
                        // block and reaches the scalar branch below, which looks up a converter by
                        // the JObject's own type name.
                        if (type != null)
                        {
                            log.Info("Converter for {0} is found. {1} is used.", jToken.ToString(), type.Name);
                            // IEvnolioSerializer is tested first, so a type that implements both
                            // interfaces is used as a serializer.
                            if (typeof(IEvnolioSerializer).IsAssignableFrom(type))
                            {
                                log.Debug("Deserializing using IEvnolioSerializer class...");
                                var converter = Activator.CreateInstance(type) as IEvnolioSerializer;
                                // An IEvnolioSerializer receives the raw text and does all of the
                                // parsing itself.
                                var des = converter.Deserialize(Json);
                                log.Info("Deserialization finished. Type:{0}", des.SafeGetTypeName());
                                return des;
                            }

                            if (typeof(IEvnolioConverter).IsAssignableFrom(type))
                            {
                                log.Debug("Deserializing using IEvnolioConverter class...");
                                // An IEvnolioConverter is filled by Json.NET from the whole text; its
                                // EvnolioObject holds the result once units, if any, have been
                                // applied.
                                var converter = JsonConvert.DeserializeObject(Json, type) as IEvnolioConverter;

                                if (converter.Units != null && converter.Units.Any())
                                {
                                    converter.ApplyUnits();
                                }

                                var res1 = converter.EvnolioObject;
                                // For a type marked HasNestedObjects, any JObject or JArray left
                                // in its public fields or properties is replaced by its JSON text.
                                DeserializeNestedObjects(res1);
                                log.Info("Deserialization finished. Type:{0}", res1.SafeGetTypeName());
                                return res1;
                            }


                            // A registered type that implements neither interface is filled by
                            // Json.NET from the whole text, type field included, and gets no
                            // nested-object pass.
                            return JsonConvert.DeserializeObject(Json, type);
                        }
                    }
                    else
                    {
                        log.Warn("{0} field not found. Unable to detect object type. Returning Json string.");
                        return Json;
                    }
                }

                // Scalars, and objects whose type field has no registered converter, arrive here.
                // The lookup key is the type name of the parsed value, not a field in the JSON.
                log.Info("Json contains {0} type data. Deserializing...", res.SafeGetTypeName());
                {
                    var type = AssembliesLoader.GetConverterType(res.SafeGetTypeName());

                    if (type != null)
                    {
                        log.Info("Converter for {0} is found. {1} is used.", res.SafeGetTypeName(), type.Name);
                        if (typeof(IEvnolioSerializer).IsAssignableFrom(type))
                        {
                            log.Debug("Deserializing using IEvnolioSerializer class...");
                            var converter = Activator.CreateInstance(type) as IEvnolioSerializer;
                            var des = converter.Deserialize(Json);
                            log.Info("Deserialization finished. Type:{0}", des.SafeGetTypeName());
                            return des;
                        }

                        if (typeof(IEvnolioConverter).IsAssignableFrom(type))
                        {
                            log.Debug("Deserializing using IEvnolioConverter class...");

                            // Unlike the object branch, the converter is created empty and given
                            // the already parsed value through SerializationObject, and no Units
                            // step runs.
                            var converter = Activator.CreateInstance(type) as IEvnolioConverter;
                            converter.SerializationObject = res;
                            var res1 = converter.EvnolioObject;
                            DeserializeNestedObjects(res1);
                            log.Info("Deserialization finished. Type:{0}", res1.SafeGetTypeName());
                            return res1;
                        }

                        log.Debug("Deserializing using JsonConvers.");
                        var res2 = JsonConvert.DeserializeObject(Json, type);
                        DeserializeNestedObjects(res2);
                        log.Info("Deserialization finished. Type:{0}", res2.SafeGetTypeName());
                        return res2;
                    }


                    // With no converter, the value Json.NET produced is returned as is, for
                    // example 42 as a long.
                    log.Info("Deserialization finished. Type:{0}", res.SafeGetTypeName());
                    return res;
                }
            }
            catch (Exceptions.TypeConverterException)
            {
                //Ignore TypeConverter exceptions. It should be already logged
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and rethrown without wrapping, unlike the typed
                // overload. TypeConverterException is let through by the catch above without
                // logging it again.
                log.Error("Unable to deserialize Json. See exception for details.");
                log.Error(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Method is using when you want to get data to specific type. 
        /// Differce with simple Deserialize is user always get object and trie cast to required type. 
        /// This method create result by creating instance of provited type.  
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Json"></param>
        /// <returns></returns>
        public static T Deserialize<T>(string Json)
        {
            try
            {
                // The private overload builds the value from typeof(T). A result that does not fit
                // T makes this cast throw, and so does a null result when T is a non-nullable
                // value type; the catch below wraps either failure.
                return (T)Deserialize(Json, typeof(T));
            }
            catch (Exceptions.TypeConverterException)
            {
                //Ignore TypeConverter exceptions. It should be already logged
                throw;
            }
            catch (Exception ex)
            {
                log.Error("Unable to deserialize Json to {0}. See exception for details.", typeof(T).Name);
                log.Error(ex);
                // The format string takes T's name as {0} and the input JSON as {1}, and the
                // original exception is kept as the inner exception.
                throw new Exceptions.TypeConverterException(string.Format(Exceptions.TypeConverterException.DeserializeTypeExceptionStr, typeof(T).Name, Json), ex);
            }
        }

        /// <summary>
        /// Serialize data to Json. 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Serialize(object data)
        {
            try
            {
                // A null value skips every branch and reaches the bottom block, where Json.NET
                // writes it as null.
                if (data != null)
                {
                    log.Debug("Serializing {0} data...", data.SafeGetTypeName());

                    // Strings are tested before IEnumerable, since a string is itself enumerable
                    // and would otherwise be written as a list of characters.
                    if (data is string)
                    {
                        log.Info("Data is string. Serializing...");
                        var str = data as string;

                        // Text that starts with { or [ and parses as JSON is passed through
                        // unquoted, so JSON that is already serialized is not wrapped a second
                        // time. For example, "[1,2]" is returned unchanged, while "[abc" fails to
                        // parse and becomes a quoted string. Leading whitespace defeats the check,
                        // so " {}" is quoted.
                        if (str.StartsWith("{") || str.StartsWith("["))
                        {
                            //Input string can be Json string
                            try
                            {
                                //Take a chance and try to convert as Json string.
                                JsonConvert.DeserializeObject(str);
                                log.Info("Serialization finished. Json was sent to converter.");
                                log.Trace("Json: {0}", str);
                                return str;
                            }
                            catch (JsonReaderException)
                            {
                                //Input is simple string. Not Json.
                                var res = JsonConvert.SerializeObject(data); //fix bsis with adding slashes for quotes
                                log.Info("Serialization finished. Json: {0}", res);
                                return res;
                            }
                        }

                        // Any other string becomes an escaped JSON string literal in quotes.
                        var res1 = JsonConvert.SerializeObject(data);
                        log.Info("Serialization finished. Json string is created");
                        log.Trace("Json: {0}", res1);
                        return res1;
                    }


                    // Dictionaries are tested before IEnumerable because they are enumerable too.
                    // Each key is converted to invariant text and serialized as a string, and each
                    // value is serialized recursively; for example, {1: "a"} gives {"1" : "a"}.
                    if (data is IDictionary)
                    {
                        log.Info("Data is Dictionary. Serializing elements...");
                        //Dictionary. 
                        var str = new System.Text.StringBuilder();
                        str.Append("{");

                        foreach (var key in (data as IDictionary).Keys)
                        {
                            // A length of 1 means only the opening brace has been written, so no
                            // separator goes before the first pair.
                            if (str.Length != 1)
                            {
                                str.Append(", ");
                            }

                            // A JSON name is a string, whatever the type of the key.
                            str.Append(string.Format("{0} : {1}", Serialize(Convert.ToString(key, System.Globalization.CultureInfo.InvariantCulture)), Serialize((data as IDictionary)[key])));
                        }


                        str.Append("}");
                        log.Info("Serialization finished. Json string is created");
                        log.Trace("Json: {0}", str.ToString());
                        return str.ToString();
                    }


                    if (data is IEnumerable)
                    {
                        log.Info("Data is Collection. Serializing elements...");

                        //Collection or array
                        var str = new System.Text.StringBuilder();

                        //check if this is 2d array                     
                        var a = data as Array;

                        // A rank-2 array becomes a JSON array of row arrays, walked by its real
                        // bounds so that non-zero lower bounds also work; a 2×3 array gives two
                        // inner arrays of three items each.
                        if (a != null && a.Rank == 2)
                        {
                            str.Append(" [");

                            for (int i = a.GetLowerBound(0); i <= a.GetUpperBound(0); i++)
                            {
                                if (i != a.GetLowerBound(0))
                                {
                                    str.Append(", ");
                                }

                                str.Append(" [");

                                for (int j = a.GetLowerBound(1); j <= a.GetUpperBound(1); j++)
                                {
                                    if (j != a.GetLowerBound(1))
                                    {
                                        str.Append(", ");
                                    }

                                    str.Append(Serialize(a.GetValue(i, j)));
                                }

                                str.Append("]");
                            }

                            str.Append("]");
                            log.Info("Serialization finished. Json string is created");
                            log.Trace("Json: {0}", str.ToString());
                            return str.ToString();
                        }


                        // Any other collection, including a 1-D array and an array of rank 3 or
                        // more, becomes one flat array, and a multi-dimensional array is
                        // enumerated in row-major order. As above, a length of 1 means only "[" is
                        // written. An empty collection gives [].
                        str.Append("[");
                        foreach (var el in data as IEnumerable)
                        {
                            if (str.Length != 1)
                            {
                                str.Append(", ");
                            }

                            str.Append(Serialize(el));
                        }

                        str.Append("]");
                        return str.ToString();
                    }

                    log.Debug("Getting converters for {0}", data.SafeGetTypeName());
                    // This lookup is by the runtime Type, whereas the untyped Deserialize looks up
                    // by name.
                    var type = AssembliesLoader.GetConverterType(data.GetType());

                    // When no converter is found, or the found type implements neither interface,
                    // control drops to the block below.
                    if (type != null)
                    {
                        if (typeof(IEvnolioSerializer).IsAssignableFrom(type))
                        {
                            log.Debug("Serializing using IEvnolioSerializer class...");
                            var converter = Activator.CreateInstance(type) as IEvnolioSerializer;
                            return converter.Serialize(data);
                        }

                        if (typeof(IEvnolioConverter).IsAssignableFrom(type))
                        {
                            log.Debug("Serializing using IEvnolioConverter class...");
                            var converter = Activator.CreateInstance(type) as IEvnolioConverter;
                            // The converter maps the object to SerializationObject, which is then
                            // serialized recursively and can itself be a dictionary, a collection
                            // or a scalar.
                            converter.EvnolioObject = data;
                            return Serialize(converter.SerializationObject);
                        }
                    }
                }

                {
                    string res = string.Empty;
                    // Doubles and floats are written with the invariant-culture ToString instead
                    // of Json.NET, so 3.0 gives 3 where Json.NET would write 3.0.
                    if (data is double)
                    {
                        log.Debug("Data is double. Processing double value using ToString method invariant culture.");
                        res = ((double)data).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (data is float)
                    {
                        log.Debug("Data is float. Processing double value using ToString method invariant culture.");
                        res = ((float)data).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {                    
                        log.Debug("Converters not found. Using JsonConvert for serialization");
                        res = JsonConvert.SerializeObject(data);
                    }

                    log.Info("Serialization finished. Json string is created");
                    log.Trace("Json: {0}",res);
                    return res; 
                }
                
            }
            catch (Exception ex)
            {
                // Every failure is wrapped again here, including a TypeConverterException from a
                // nested call. An error in a deeply nested value therefore ends up several levels
                // down the InnerException chain.
                log.Error("Unable to serialize {0}. See exception for more details.", data.SafeGetTypeName());
                log.Error(ex);
                throw new Exceptions.TypeConverterException(string.Format("Unable to Serialize {0}. See inner exception for more details", data.SafeGetTypeName()), ex);
            }
        }

        /// <summary>
        /// Only boxes and forwards the value; T plays no part in choosing a converter, which
        /// depends on the runtime type.
        /// </summary>
        public static string Serialize<T>(T data)
        {
            return Serialize((object)data);
        }

        /// <summary>
        /// Typed counterpart of Deserialize(string): here the target Type, not the shape of the
        /// JSON or a type field, decides the path. Nested values recurse with the element or item
        /// type.
        /// </summary>
        private static object Deserialize(string Json, Type t)
        {
            log.Debug("Deserializing Json as {0} : \"{1}\"", t.Name, Json);

            // Is string
            if (t == typeof(string))
            {
                log.Info("Deserialization finished. Type:{0}", Json.SafeGetTypeName());
                // For a string target a JSON string is read without its quotes; any other input is
                // returned as is, without parsing.
                return Json != null && Json.TrimStart().StartsWith("\"") ? JsonConvert.DeserializeObject<string>(Json) : Json;
            }

            //Is Arrays
            if (typeof(IEnumerable).IsAssignableFrom(t))
            {
                // Covers arrays, dictionaries and lists; a string target has already been handled
                // above. The text is parsed once without a type only to see whether it holds a
                // JSON array.
                var obj = JsonConvert.DeserializeObject(Json);

                if (t.IsArray)
                {
                    log.Info("{0} is array. Json contains array. Deserializing array items...", t.Name);
                    if (obj is JArray)
                    {
                        //single row array                           
                        var arr = obj as JArray;
                        //T[]
                        if (t.GetArrayRank() == 1)
                        {
                            log.Info("{0} is one dimension array. Deserializing elements...", t.Name);
                            // For example, int[] from "[1,2]" creates an array of length 2 and
                            // fills each slot by re-serializing its token and recursing with int.
                            var res = Array.CreateInstance(t.GetElementType(), arr.Count);

                            for (int i = 0; i < arr.Count; i++)
                            {
                                res.SetValue(Deserialize(JsonConvert.SerializeObject(arr[i]), t.GetElementType()), i);
                            }
                            log.Info("Deserialization finished. Type:Array[{0}], Count:{0}, ", res.Length);

                            return res;
                        }

                        //two d arrays

                        var s = 1;
                        log.Info("{0} is two dimension array. Deserializing elements...", t.Name);

                        // The second dimension is the length of the longest inner array, and at
                        // least 1. Shorter rows leave their trailing cells at the element type's
                        // default, so [[1,2,3],[4]] as int[,] gives a 2×3 array whose second row
                        // is 4, 0, 0.
                        foreach (var jToken in arr.OfType<JArray>())
                        {
                            if (jToken.Count > s) s = jToken.Count;
                        }

                        var res2d = Array.CreateInstance(t.GetElementType(), arr.Count, s);

                        for (int i = 0; i < arr.Count; i++)
                        {
                            // A row that is a scalar rather than an array goes into column 0, so
                            // [[1,2],5] gives a 2×2 array whose second row is 5, 0.
                            if (arr[i] is JArray)
                            {
                                //two or more elements
                                for (int j = 0; j < (arr[i] as JArray).Count; j++)
                                {
                                    res2d.SetValue(Deserialize(JsonConvert.SerializeObject(arr[i][j]), t.GetElementType()), i, j);
                                }
                            }
                            else
                            {
                                //single used for 1xn arrays first element 
                                res2d.SetValue(Deserialize(JsonConvert.SerializeObject(arr[i]), t.GetElementType()), i, 0);
                            }
                        }
                        log.Info("Deserialization finished. Type:Array[{0},{1}], Count:{0}:{1}, ", res2d.Length, s);
                        return res2d;
                    }

                    // A JSON value that is not an array is wrapped as a single element: "5" gives
                    // [5] for int[] and a 1×1 array for int[,].
                    log.Info("{0} is array. Json contains single value. Deserializing...", t.Name);
                    if (t.GetArrayRank() == 1)
                    {
                        var res = Array.CreateInstance(t.GetElementType(), 1);
                        res.SetValue(Deserialize(Json, t.GetElementType()), 0);
                        log.Info("Deserialization finished. Type:Array[1], Value:{0}, ", res.GetValue(0));
                        return res;
                    }
                    var res2 = Array.CreateInstance(t.GetElementType(), 1, 1);
                    res2.SetValue(Deserialize(Json, t.GetElementType()), 0, 0);
                    log.Info("Deserialization finished. Type:Array[1][1], Value:{0}, ", res2.GetValue(0, 0));
                    return res2;
                }

                // A dictionary is no list: Json.NET fills it.
                if (typeof(IDictionary).IsAssignableFrom(t))
                {
                    return JsonConvert.DeserializeObject(Json, t);
                }

                //Generic Collection.


                IList res3 = null;

                // Interface targets such as IList<T> or IEnumerable<T> are built as List<T> from
                // the first generic argument. A concrete target needs a parameterless constructor
                // and must implement IList, since items are added through IList.
                if (t.IsInterface)
                {
                    //can assume T<T> for interfaces
                    res3 = Activator.CreateInstance(typeof(List<>).MakeGenericType(t.GetGenericArguments()[0])) as IList;
                }
                else
                {
                    res3 = Activator.CreateInstance(t) as IList;
                }

                if (obj is JArray)
                {
                    log.Info("{0} is Collection. Json contains array. Deserializing elements...", t.Name);

                    foreach (var jToken in obj as JArray)
                    {
                        res3.Add(Deserialize(JsonConvert.SerializeObject(jToken), t.GetGenericArguments()[0]));
                    }
                    log.Info("Deserialization finished. Type:{0}<{1}>, Count:{2}, ", res3.SafeGetTypeName(), res3.GetType().GetGenericArguments()[0].Name, res3.Count);
                }
                else
                {
                    log.Info("{0} is Collection. Json contains single value. Deserializing item...", t.Name);
                    // A value that is not an array becomes a one-item collection, while an empty
                    // string gives an empty collection.
                    if (!string.IsNullOrEmpty(Json))
                    {
                        res3.Add(Deserialize(Json, t.GetGenericArguments()[0]));
                    }

                    log.Info("Deserialization finished. Type:{0}<{1}>, Count:{2}, ", res3.SafeGetTypeName(), res3.GetType().GetGenericArguments()[0].Name, res3.Count);
                }
                return res3;
            }



            //Check custom convertors
            {
                // A target that is not a collection first tries a converter registered for its
                // Type, testing the serializer interface before the converter interface as
                // elsewhere.
                var type = AssembliesLoader.GetConverterType(t);
                log.Debug("Getting Converter for {0}", t.Name);
                if (type != null)
                {
                    log.Info("Converter for {0} is found. {1} is used.", t.Name, type.Name);
                    if (typeof(IEvnolioSerializer).IsAssignableFrom(type))
                    {
                        log.Debug("Deserializing using IEvnolioSerializer class...");
                        var converter = Activator.CreateInstance(type) as IEvnolioSerializer;
                        var d = converter.Deserialize(Json);
                        log.Info("Deserialization finished. Type:{0}", d.SafeGetTypeName());
                        return d;
                    }

                    if (typeof(IEvnolioConverter).IsAssignableFrom(type))
                    {
                        log.Debug("Deserializing using IEvnolioConverter class...");
                        var converter = Activator.CreateInstance(type) as IEvnolioConverter;
                        // The JSON is parsed without a type first, so SerializationObject receives
                        // a JObject, a JArray or a plain scalar, not text.
                        converter.SerializationObject = JsonConvert.DeserializeObject(Json);
                        var d = converter.EvnolioObject;
                        DeserializeNestedObjects(d);
                        log.Info("Deserialization finished. Type:{0}", d.SafeGetTypeName());
                        return d;
                    }
                }

                //Custom converter not found try to deserialize as is.
                //Default
                log.Debug("Converter not found. Using JsonConvert", t.Name);
                // Any JsonConverter attributes on t, inherited ones included, are instantiated and
                // passed to Json.NET; each converter type needs a parameterless constructor.
                var converters = t.GetCustomAttributes(typeof(JsonConverterAttribute), true)
                .Cast<JsonConverterAttribute>()
                                        .ToArray();


                var forDeserialize = converters.Select(attr => Activator.CreateInstance(attr.ConverterType))
                     .Cast<JsonConverter>()
                     .ToArray();


                var res2 = JsonConvert.DeserializeObject(Json, t, forDeserialize);


                // A JArray or JObject result means t did not fix the shape, as when t is object.
                // In that case an array is deserialized again as List<t>, and an object becomes a
                // Dictionary<string, object> whose nested objects and arrays stay JObject or
                // JArray.
                if (res2 is JArray)
                {
                    log.Info("Json contains array. Deserializing Json as array...", t.Name);
                    return Deserialize(Json, typeof(List<>).MakeGenericType(new[] { t }));
                }

                if (res2 is JObject)
                {
                    log.Info("Json contains Dictionaly. Deserializing Json as Dictionary...", t.Name);
                    var dictionary = (res2 as JObject).ToObject<Dictionary<string, object>>();
                    log.Info("Deserialization finished. Type:Dictionaty<{0},{1}>, Count:{2}, ", dictionary.GetType().GetGenericArguments()[0], dictionary.GetType().GetGenericArguments()[1], dictionary.Count);
                    return dictionary;
                }
                //Json contains single value
                DeserializeNestedObjects(res2);

                log.Info("Deserialization finished. Type:{0}", res2.SafeGetTypeName());
                return res2;
            }
        }

        /// <summary>
        /// Replaces each public field or property value that is still a JObject or JArray with its
        /// JSON text, but only on types marked HasNestedObjects. Such a member must accept a string
        /// value, for example by being typed object, for the assignment to succeed. Other values
        /// are left alone, and null input does nothing.
        /// </summary>
        private static void DeserializeNestedObjects(object data)
        {
            if (data == null)
            {
                return;
            }

            var attrs = data.GetType().GetCustomAttributes(typeof(HasNestedObjects), true);
            if (!attrs.Any())
            {
                return;
            }

            // Fields are processed before properties, so a property that reads a field already
            // rewritten sees the string, not the JObject.
            foreach (var fieldInfo in data.GetType().GetFields())
            {
                var v = fieldInfo.GetValue(data);
                if (v is JObject || v is JArray)
                {
                    fieldInfo.SetValue(data, JsonConvert.SerializeObject(v));
                }
            }

            foreach (var propertyInfo in data.GetType().GetProperties())
            {
                var v = propertyInfo.GetValue(data, null);
                if (v is JObject || v is JArray)
                {
                    propertyInfo.SetValue(data, JsonConvert.SerializeObject(v), null);
                }
            }
        }
    }
}
