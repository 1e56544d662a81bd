using System.Collections.Generic;
using Evnolio.Serialization.Serializers;

namespace Evnolio.Serialization
{
    public class SerializationSettings
    {
        public SerializationSettings()
        {
            EnableUnitsSupport = false;
            CaseInsensitiveDeserialization = false;
            ProcessPublicProperties = true;
            ProcessPublicFields = true;
            RemoveIgnoredMembersFromExtensionData = true;
            // Nested objects become Dictionary<string, object> unless this is changed.
            StoreDictionaryToObject = StoreDictionaryMode.Dictionary;
            // These converters are created fresh for each settings instance, so editing one list
            // never affects another.
            CustomSerializers = new List<CustomSerializer>
                                    {
                                        new CharSerializer(),
                                        new BooleanSerializer(),
                                        new NumberSerializer(),
                                        new StringSerializer(),
                                        new EnumSerializer(),
                                        new UriSerializer(),
                                        new GuidSerializer(),
                                        new DateTimeSerializer(),
                                        new DateTimeOffsetSerializer(),
                                        new TimeSpanSerializer(),
                                        new VersionSerializer(),
                                        new NullableSerializer()
                                    };
        }

        //Enables support for objects apply units values mechanism.
        public bool EnableUnitsSupport { get; set; }

        //Enables deserialization with Case Insensitive mode. 
        public bool CaseInsensitiveDeserialization { get; set; }

        //Enables search public propertires in the target object to deserealise
        public bool ProcessPublicProperties { get; set; }

        //Enables search public fields in the target object to deserealise
        public bool ProcessPublicFields { get; set; }

        /*
         * Ignored members will be skipped during deserialization.
         * Ignored members can be stored in object's ExtensionData field.
         * To store ignored member's value in the object's ExtensionData field set this flag to false.
         */
        public bool RemoveIgnoredMembersFromExtensionData { get; set; }

        public StoreDictionaryMode StoreDictionaryToObject { get; set; }

        /// <summary>
        /// Public field rather than property, so callers may replace the whole list as well as edit
        /// it.
        /// </summary>
        public IList<CustomSerializer> CustomSerializers;

        /// <summary>
        /// StoreDictionaryToObject and CustomSerializers are not compared, so settings differing
        /// only there count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            SerializationSettings other = obj as SerializationSettings;
            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        public bool Equals(SerializationSettings obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            if (EnableUnitsSupport != obj.EnableUnitsSupport)
            {
                return false;
            }

            if (CaseInsensitiveDeserialization != obj.CaseInsensitiveDeserialization)
            {
                return false;
            }

            if (ProcessPublicProperties != obj.ProcessPublicProperties)
            {
                return false;
            }

            if (ProcessPublicFields != obj.ProcessPublicFields)
            {
                return false;
            }

            if (RemoveIgnoredMembersFromExtensionData != obj.RemoveIgnoredMembersFromExtensionData)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each flag adds a distinct bit above the base 1, so the five flags map one-to-one onto
        /// values 1..63. Fields ignored by Equals must stay out of this hash as well. Example:
        /// units support and public fields on gives 1 + 0x2 + 0x10 = 19.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 1;

            result += EnableUnitsSupport ? 0x2 : 0x0;
            result += CaseInsensitiveDeserialization ? 0x4 : 0x0;
            result += ProcessPublicProperties ? 0x8 : 0x0;
            result += ProcessPublicFields ? 0x10 : 0x0;
            result += RemoveIgnoredMembersFromExtensionData ? 0x20 : 0x0;

            return result;
        }

        //the mode that defines what will be created e.g. for 'IDictionary<string, Object>' target type
        public enum StoreDictionaryMode
        {
            SerializationObject, //store all nested objects as 'Evnolio.SerializationObject'
            Dictionary, //store all nested objects as 'Dictionary<string, object>'
            DoNotStore, //do not store
            IDictionary, //store all nested objects as 'Dictionary<string, object>', as Dictionary does
            Always, //always keep a nested object in an 'object' member as 'Dictionary<string, object>'
            NotStore = DoNotStore,
        };
    }
}
