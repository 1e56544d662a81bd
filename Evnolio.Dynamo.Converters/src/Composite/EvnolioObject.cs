/*
 * Wraps deserialized non-list data for Dynamo. CanConvert accepts only a DynamoDataWrapper target
 * with data that is not an IList. SetSerializationObject stores a new wrapper, and
 * GetEvnolioObject returns that same instance, so it yields null until SetSerializationObject has
 * run.
 */
using System;
using Evnolio.Serialization;


namespace Evnolio.Dynamo.Converters.Composite {

    public class EvnolioObject : ICompositeConverter<object>, IConverter<DynamoDataWrapper> {

        private DynamoDataWrapper dataWrapper;


        public static bool CanConvert(object data, Type objectType) {
            return (objectType == typeof(DynamoDataWrapper)) && !(data is System.Collections.IList);
        }

        public DynamoDataWrapper GetEvnolioObject(object context = null) {
            return dataWrapper;
        }

        public void SetSerializationObject(object data) {
            dataWrapper = new DynamoDataWrapper(data);
        }

        public void SetEvnolioObject(DynamoDataWrapper data, object context = null) { }

        public object GetSerializationObject() {
            return null;
        }
    }
}
