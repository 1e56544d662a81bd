/*
 * Turns base64 text holding an XML-serialized List<object> into the output of
 * DataSerializer.Serialize. DeserializeXml decodes the text and reads it with XmlSerializer, using
 * the converter types from SDKHolder as extra known types. It then takes the first element of the
 * list, rebuilds it with SortOutObjects and serializes the result. Any exception along this path
 * is logged and turned into an empty string, so callers get either serialized text or "".
 */
using System;
using Evnolio.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Evnolio.Logger;

namespace Evnolio.Dynamo.NodeModels.Deprecated
{
    public static class XmlDeserializer
    {
        static readonly ILogger Logger = LogHelper.GetLogger("Evnolio.Dynamo");
        public static string DeserializeXml(string content)
        {
            if (String.IsNullOrEmpty(content)) return String.Empty;
            try
            {
                // First() takes only the first item of the top-level list; an empty list, or a
                // null result from the "as" cast in DeserializeGeometry, throws here and is caught
                // below.
                return DataSerializer.Serialize(SortOutObjects(DeserializeGeometry(content).First()));
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return String.Empty;
            }
        }

        static IEnumerable<object> DeserializeGeometry(string content)
        {
            var data = Convert.FromBase64String(content);
            var sm = new MemoryStream(data);

            // The extra types let the serializer recognize the converter classes from SDKHolder;
            // if the XML names a type missing from that list, Deserialize throws and the catch in
            // DeserializeXml handles it.
            var serializer = new XmlSerializer(typeof(List<object>), SDKHolder.Instance.ConverterTypes.ToArray());
            // DTDs are rejected and no XmlResolver is set, so the reader fetches no external
            // resources while parsing.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(sm, settings))
            {
                return serializer.Deserialize(reader) as List<object>;
            }
        }

        /// <summary>
        /// Nested lists are rebuilt recursively. An item that is not a list passes through only
        /// through GetEvnolioObject, and only when it implements IConverter&lt;&gt;; otherwise it
        /// becomes null at the top and stays unchanged inside a list.
        /// </summary>
        static object SortOutObjects(object value)
        {
            if (!(value is List<object> objects))
            {
                if (IsConverter(value))
                {
                    // A dynamic call is used because the generic argument of IConverter<> is not
                    // known here, so GetEvnolioObject is bound on the runtime type.
                    return ((dynamic) value).GetEvnolioObject();
                }

                return null;
            }

            var result = new List<object>();
            foreach (var o in objects)
            {
                if (o is List<object> || (o != null && IsConverter(o)))
                {
                    result.Add(SortOutObjects(o));
                }
                else
                {
                    // Other items inside a list are added unchanged.
                    result.Add(o);
                }
            }

            return result;
        }

        static bool IsConverter(object value)
        {
            // Calls GetType on value, so the argument must be non-null; inside lists,
            // SortOutObjects checks for null before calling this.
            return value.GetType().GetInterfaces().Any(el =>
                el.IsGenericType && el.GetGenericTypeDefinition() == typeof(IConverter<>));
        }
    }
}
