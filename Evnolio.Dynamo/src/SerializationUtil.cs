namespace Evnolio.Dynamo
{
    using Serialization;
    using Serialization.Serializers;
    using System;
    using System.IO;

    using Evnolio.Dynamo.Converters;
    using SDK.Types;
    using Evnolio.SDK;

    public static class SerializationUtil
    {
        /// <summary>
        /// Serialization settings
        /// </summary>
        private static readonly SerializationSettings settings;

        /// <summary>
        /// Static constructor for the class.
        /// </summary>
        static SerializationUtil()
        {
            // One settings instance is shared by every Serialize and Deserialize call. Changing it
            // here changes both directions.
            settings = new SerializationSettings();

            settings.EnableUnitsSupport = true;
            settings.StoreDictionaryToObject = SerializationSettings.StoreDictionaryMode.NotStore;

            // Serializers are kept in this order. The converter set comes first, and the
            // unsupported-type serializer is added after it as the last entry.
            settings.CustomSerializers.Add(new ConvertersSerializer(Converters.Utils.ConverterTypes));
            settings.CustomSerializers.Add(new UnsupportedTypeConverter());
        }

        /// <summary>
        /// Given an object will serialize it into a stream using serialization
        /// </summary>
        /// <param name="data">The instance of an object to serialize</param>
        /// <returns>A stream holding the serialized representation of the object</returns>
        public static Stream Serialize(object data, Serialization.SerializationErrorHandler onError)
        {
            // Serialization problems go to onError. The returned stream holds the whole JSON
            // string.
            string json = DataProcessor.StoreObject(data, settings, onError);
            return StreamUtils.GenerateStreamFromString(json);
        }

        /// <summary>
        /// Deserializes the data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static DynamoDataWrapper Deserialize(String data, Serialization.SerializationErrorHandler onError,  Project project)
        {
            // Parse the text into a generic object graph first, then map that graph onto the
            // wrapper type using the shared settings.
            var stored = DataSerializer.Deserialize<object>(data);
            return DataProcessor.PopulateObject<DynamoDataWrapper>(stored, settings, onError, project);
        }
    }
}
