using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evnolio.Serialization
{
    /// <summary>
    /// The engine's JSON text layer. Serialize writes one JSON value; Deserialize parses JSON text into the plain graph
    /// that TypeDeserializer reads: objects as Dictionary&lt;string, object&gt;, arrays as object[], integers as long
    /// (BigInteger when too large), reals as double, dates as DateTimeOffset.
    /// </summary>
    public static class DataSerializer
    {
        private static readonly JsonSerializerSettings WriterSettings = new JsonSerializerSettings
        {
            Culture = CultureInfo.InvariantCulture,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
        };

        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, WriterSettings);
        }

        public static T Deserialize<T>(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.DateTimeOffset;
                reader.FloatParseHandling = FloatParseHandling.Double;
                reader.Culture = CultureInfo.InvariantCulture;
                var token = JToken.ReadFrom(reader);
                if (reader.Read())
                    throw new JsonReaderException("Additional text found after the JSON value.");
                return (T)ToPlain(token);
            }
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
                case JTokenType.Array:
                    return token.Select(ToPlain).ToArray();
                case JTokenType.Integer:
                    var number = ((JValue)token).Value;
                    return number is BigInteger ? number : System.Convert.ToInt64(number, CultureInfo.InvariantCulture);
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
