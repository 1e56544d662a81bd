/*
 * Wraps a deserialized list for Dynamo. SetSerializationObject stores the raw array, and
 * GetEvnolioObject later turns it into a DynamoDataWrapper. If any item is a scene element, the
 * result is the list of top-level elements expanded through the scene. Otherwise, if any item is
 * itself a list, nested lists are walked and every dictionary in them is populated into an object
 * using shared static settings, with population failures keeping the raw JSON.
 */
using Evnolio.Dynamo.Converters.SceneElements;
using Evnolio.Serialization;
using Evnolio.Serialization.Serializers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Evnolio.Dynamo.Converters.Composite
{
    public class EvnolioArray : ICompositeConverter<object[]>, IConverter<DynamoDataWrapper>
    {
        /// <summary>
        /// Set by SetSerializationObject and read by GetEvnolioObject, so that call must come
        /// first.
        /// </summary>
        object[] serializationData;
        static readonly SerializationSettings settings;

        /// <summary>
        /// Runs once per type; it registers a serializer over Utils.ConverterTypes that every
        /// nested-list population then uses.
        /// </summary>
        static EvnolioArray()
        {
            settings = new SerializationSettings()
            {
                EnableUnitsSupport = true,
                StoreDictionaryToObject = SerializationSettings.StoreDictionaryMode.Always
            };

            settings.CustomSerializers.Add(new ConvertersSerializer(Utils.ConverterTypes));
        }

        public static bool CanConvert(object data, Type objectType)
        {
            return objectType == typeof(DynamoDataWrapper) && data is IList;
        }

        public DynamoDataWrapper GetEvnolioObject(object context = null)
        {
            object convertedData = serializationData;

            // Scene elements take precedence, so a mixed array holding both scene elements and
            // lists goes only through ReadScene.
            if (serializationData.OfType<ISceneElement>().Any())
            {
                convertedData = ReadScene(serializationData);
            }
            else if (serializationData.OfType<IList>().Any())
            {
                convertedData = DeserializeNestedList(serializationData, context);
            }
            return new DynamoDataWrapper(convertedData);
        }

        public void SetSerializationObject(object[] data)
        {
            serializationData = data;
        }

        private object ReadScene(object[] data)
        {
            return data.OfType<ISceneElement>().
                Where(el => el.IsTopLevel(data)).
                Select(el => el.GetEntryElements(data, null)).
                ToList();
        }
        /// <summary>
        /// Replaces items in place and recurses into sublists, so the stored array itself ends up
        /// holding the populated objects; items that are neither lists nor dictionaries are left as
        /// they are.
        /// </summary>
        private IList DeserializeNestedList(IList data, object context)
        {
            for (int i = 0; i < data.Count; i++)
            {
                if (data[i] is IList list)
                {
                    data[i] = DeserializeNestedList(list, context);
                }
                else if (data[i] is Dictionary<string, object> dict)
                {
                    data[i] = DataProcessor.PopulateObject<object>(dict, settings, OnSerializationError, context);
                }
            }
            return data;
        }
        /// <summary>
        /// Marks the error handled and substitutes the raw JSON, so one bad dictionary does not
        /// stop the rest of the list.
        /// </summary>
        private void OnSerializationError(object context, SeriazationErrorArgs args)
        {
            args.Value = args.Json;
            args.Handled = true;
        }

        public void SetEvnolioObject(DynamoDataWrapper data, object context = null)
        {
        }
        public object[] GetSerializationObject()
        {
            return null;
        }

    }
}
