/*
 * Holds a serializer for text only and the exception type used across the serialization code.
 * EvnolioSerialize returns strings unchanged and rejects anything else; ContentType is the only
 * one of its settings that receives a value. Exceptions nests TypeConverterException together with
 * format strings that take a type or class name and the JSON text.
 */
using System;
using Newtonsoft.Json;

namespace Evnolio.SDK.Serialization
{
    class EvnolioSerialize
    {
        public EvnolioSerialize()
        {
            ContentType = "application/json";
        }

        public string Serialize(object obj)
        {
            if (obj is string)
                return (string)obj;
            // Any value that is not a string, null included, throws here.
            throw new Exceptions.TypeConverterException("Type could not be serialized. Please check convertors!");
        }

        public string ContentType { get; set; }

        public string DateFormat { get; set; }

        public string Namespace { get; set; }

        public string RootElement { get; set; }
    }

    class Exceptions
    {
        public class TypeConverterException : Exception
        {
            public TypeConverterException(string message) : base(message)
            {
            }
            public TypeConverterException(string message, Exception innerException) : base(message, innerException)
            { 
            
            }

            internal static readonly string DeserializeTypeExceptionStr = "Unable to Deserialize {0} from {1}. See inner exception for more details";
            internal static readonly string DeserializeJSonExceptionStr = "Unable to Deserialize Json:{0}. See inner exception for more details";
            internal static readonly string ConvertorNotFountExceptionStr = "Convertor not found for class: '{0}'. JSON {1}";
        }
    }
}
