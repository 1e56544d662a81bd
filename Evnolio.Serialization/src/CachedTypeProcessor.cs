/*
 * Builds and caches, per type and settings object, a map from serialized member name to the
 * reflected field or property behind it, with flags saying how each member is to be stored.
 * GetTypeInfo is the entry point: it looks up a TypeKey in a static cache under a lock and, on a
 * miss, runs generateTypeInfo. That method scans the type's instance members and applies ignore,
 * extension-data, naming and public-member rules. Callers asking for the same key all receive the
 * one cached dictionary instance.
 */
namespace Evnolio.Serialization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    internal static class CachedTypeProcessor
    {
        /// <summary>
        /// Cache key pairing a type's full name with a settings object, so one type read under
        /// different settings gets separate member maps. Whether two settings instances share an
        /// entry depends on how SerializationSettings implements Equals and GetHashCode.
        /// </summary>
        private class TypeKey
        {
            private string typeName;

            private SerializationSettings settingsObj;

            internal TypeKey(Type objectType, SerializationSettings settings)
            {
                this.typeName = objectType.FullName;
                this.settingsObj = settings;
            }

            public override bool Equals(object obj)
            {
                TypeKey other = obj as TypeKey;
                if (other == null)
                {
                    return false;
                }
                else
                {
                    return Equals(other);
                }
            }

            public bool Equals(TypeKey obj)
            {
                return (typeName.Equals(obj.typeName) && settingsObj.Equals(obj.settingsObj));
            }

            public override int GetHashCode()
            {
                // Mixes both parts with the common 17/23 multiply-and-add scheme, mirroring the
                // two fields that Equals compares.
                int hash = 17;
                hash = hash * 23 + typeName.GetHashCode();
                hash = hash * 23 + settingsObj.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Wraps a reflected member and forwards the MemberInfo overrides to it. It adds two flags:
        /// ShouldStrore, which SerializeObject reads to write a member, skip it when null, or
        /// always skip it; and IsExtDictionary, which marks the member whose entries merge into the
        /// enclosing object.
        /// </summary>
        internal class ExtendedMemberInfo : MemberInfo
        {
            internal ExtendedMemberInfo(MemberInfo data)
            {
                Info = data;
                IsExtDictionary = false;
                ShouldStrore = StoreOption.Store;
            }

            internal MemberInfo Info
            {
                get; private set;
            }

            internal enum StoreOption
            {
                Store,
                IgnoreNull,
                DoNotStore
            }

            internal StoreOption ShouldStrore
            {
                get; set;
            }

            internal bool IsExtDictionary
            {
                get; set;
            }

            public override Type DeclaringType
            {
                get
                {
                    return Info.DeclaringType;
                }
            }

            public override object[] GetCustomAttributes(Type attributeType, bool inherit)
            {
                return Info.GetCustomAttributes(attributeType, inherit);
            }

            public override object[] GetCustomAttributes(bool inherit)
            {
                return Info.GetCustomAttributes(inherit);
            }

            public override bool IsDefined(Type attributeType, bool inherit)
            {
                return Info.IsDefined(attributeType, inherit);
            }

            public override MemberTypes MemberType
            {
                get
                {
                    return Info.MemberType;
                }
            }

            public override string Name
            {
                get
                {
                    return Info.Name;
                }
            }

            public override Type ReflectedType
            {
                get
                {
                    return Info.ReflectedType;
                }
            }
        }

        /// <summary>
        /// Cache key for the extension-data member. No C# member name can contain spaces, so it
        /// cannot collide with a key taken from a member's own name; with several extension
        /// members, the last one scanned wins.
        /// </summary>
        internal const string ExtMarker = " ext ";

        /// <summary>
        /// Filled lazily and never evicted; access is locked, so concurrent first use of a type
        /// fills it once.
        /// </summary>
        private static Dictionary<TypeKey, Dictionary<string, ExtendedMemberInfo>> typeCache = new Dictionary<TypeKey, Dictionary<string, ExtendedMemberInfo>>();

        /// <summary>
        /// Generation runs inside the lock, so a slow first scan blocks every other lookup, but
        /// each key is built at most once.
        /// </summary>
        internal static Dictionary<string, ExtendedMemberInfo> GetTypeInfo(Type objectType, SerializationSettings settings)
        {
            TypeKey key = new TypeKey(objectType, settings);
            lock (typeCache)
            {
                if (!typeCache.ContainsKey(key))
                {
                    typeCache[key] = generateTypeInfo(objectType, settings);
                }

                return typeCache[key];
            }
        }

        /// <summary>
        /// Rules apply in this order: ignore attributes, extension data, JsonProperty name,
        /// DataMember name, and, only when neither naming attribute is present, the public property
        /// and field settings. Entries are written with the indexer, so a later member mapping to
        /// an existing key replaces the earlier one instead of throwing.
        /// </summary>
        private static Dictionary<string, ExtendedMemberInfo> generateTypeInfo(Type objectType, SerializationSettings settings)
        {
            Dictionary<string, ExtendedMemberInfo> memberInfos = null;
            // With this comparer, names that differ only in case share a key; members Id and ID
            // end up as one entry, holding the later one scanned.
            if (settings.CaseInsensitiveDeserialization)
            {
                memberInfos = new Dictionary<string, ExtendedMemberInfo>(StringComparer.CurrentCultureIgnoreCase);
            }
            else
            {
                memberInfos = new Dictionary<string, ExtendedMemberInfo>();
            }

            // The scan also returns non-public members and members such as methods; those without
            // a naming attribute fail the casts below and are dropped, so non-public fields and
            // properties enter only through JsonProperty or DataMember.
            foreach (var item in objectType.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // skip if JsonIgnore or NonSerialized
                if (item.GetCustomAttributes(typeof(JsonIgnoreAttribute), true).Any() || item.GetCustomAttributes(typeof(NonSerializedAttribute), true).Any())
                {
                    // With this setting, an ignored member still gets an entry under its own name,
                    // marked DoNotStore, which SerializeObject skips; without it, the member has
                    // no entry.
                    if (settings.RemoveIgnoredMembersFromExtensionData)
                    {
                        memberInfos[item.Name] = new ExtendedMemberInfo(item) { ShouldStrore = ExtendedMemberInfo.StoreOption.DoNotStore };
                    }
                    continue;
                }

                // No continue follows this branch, so the same member is also checked by the
                // naming rules below and can gain a second entry under its name.
                if (item.GetCustomAttributes(typeof(JsonExtensionDataAttribute), false).Any())
                {
                    memberInfos[ExtMarker] = new ExtendedMemberInfo(item) { IsExtDictionary = true };
                }

                // if JsonProperty, use name instead
                var jsonProp = item.GetCustomAttributes(typeof(JsonPropertyAttribute), true).OfType<JsonPropertyAttribute>().FirstOrDefault();
                if (jsonProp != null)
                {
                    memberInfos[jsonProp.Name] = new ExtendedMemberInfo(item) { ShouldStrore = jsonProp.IgnoreNullValue ? ExtendedMemberInfo.StoreOption.IgnoreNull : ExtendedMemberInfo.StoreOption.Store };
                }
                else
                {
                    var prop = item.GetCustomAttributes(typeof(DataMemberAttribute), true).OfType<DataMemberAttribute>().FirstOrDefault();
                    // A DataMember without a name goes by the member's own name.
                    if (prop != null)
                    {
                        memberInfos[prop.Name ?? item.Name] = new ExtendedMemberInfo(item);
                    }
                    else
                    {
                        if (settings.ProcessPublicProperties)
                        {
                            // property with a getter or setter
                            var propInfo = item as PropertyInfo;
                            // The argument-free GetSetMethod and GetGetMethod return only public
                            // accessors, so a property qualifies with at least one public
                            // accessor; one with a public setter but no public getter is cached
                            // yet never written by SerializeObject.
                            if (propInfo != null && ((propInfo.GetSetMethod() != null) || (propInfo.GetGetMethod()) != null))
                            {
                                memberInfos[item.Name] = new ExtendedMemberInfo(item);
                                continue;
                            }
                        }

                        if (settings.ProcessPublicFields)
                        {
                            // public field
                            var fieldInfo = item as FieldInfo;
                            if (fieldInfo != null && fieldInfo.IsPublic)
                            {
                                memberInfos[item.Name] = new ExtendedMemberInfo(item);
                            }
                        }
                    }
                }
            }

            return memberInfos;
        }
    }
}
