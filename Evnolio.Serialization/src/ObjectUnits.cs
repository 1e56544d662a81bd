/*
 * Stores unit strings as a tree keyed by field path, where each node holds a default unit and,
 * once needed, named child nodes. A field with no child of its own takes its parent's default. The
 * indexer setter walks a slash-separated path and creates the missing children along it, while the
 * getter and GetChildUnits accept a single segment only, so nested lookups chain GetChildUnits
 * calls. Enumeration and ToDictionary flatten the tree back into path/unit pairs, using "/" for a
 * node's own default and leaving that entry out wherever the default is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Evnolio.Serialization
{
    [Serializable]
    public class ObjectUnits : IEnumerable, IEnumerable<DictionaryEntry>
    {
        /// <summary>
        /// Child nodes keyed by one path segment; stays null until a child is first set, so every
        /// reader checks for null before looking a key up.
        /// </summary>
        private Dictionary<string, ObjectUnits> units;

        /// <summary>
        /// Starts with an empty default, which the enumerators treat as no unit and leave out.
        /// </summary>
        public ObjectUnits()
            : this(string.Empty)
        {
            
        }

        private string defaultUnits = string.Empty;
        public ObjectUnits(string units)
        {
            DefaultUnits = units;
        }

        public string this[string fieldName]
        {
            get
            {
                // Throws for any name containing a slash, so a nested unit must be read by first
                // fetching the child through GetChildUnits.
                VerifyFieldName(fieldName);
                if (units == null || !units.ContainsKey(fieldName))
                    return DefaultUnits;
                return units[fieldName].DefaultUnits;
            }
            set
            {
                if (fieldName.StartsWith("/"))
                    fieldName = fieldName.Substring(1);
                if (string.IsNullOrEmpty(fieldName))
                {
                    // An empty path, after one leading slash is dropped, targets this node itself;
                    // children created earlier keep the default they copied, so the new value
                    // reaches only fields that have no child yet.
                    DefaultUnits = value;
                    return;
                }
                if (units == null)
                    units = new Dictionary<string, ObjectUnits>();

                // Splits at the first slash: for "a/b/c" the current key is "a" and "b/c" is
                // handed to the child, recursing one segment per level until the remainder is
                // empty.
                var currentKey = fieldName;
                var remainedKey = string.Empty;
                int index = fieldName.IndexOf('/');
                if (index != -1)
                {
                    currentKey = fieldName.Substring(0, index);
                    remainedKey = fieldName.Substring(index + 1, fieldName.Length - index - 1);
                }
                // A missing child starts from this node's default, so its other fields keep
                // inheriting it; an empty remaining path sets the child's own default.
                if (!units.ContainsKey(currentKey))
                    units[currentKey] = new ObjectUnits(DefaultUnits);
                units[currentKey][remainedKey] = value;
            }
        }

        /// <summary>
        /// Returns the stored child itself, so changes to it show up in this tree; when none exists
        /// it returns a new detached node carrying this node's default, and changes to that node
        /// are not kept.
        /// </summary>
        public ObjectUnits GetChildUnits(string fieldName)
        {
            VerifyFieldName(fieldName);
            if (units == null || !units.ContainsKey(fieldName))
                return new ObjectUnits(DefaultUnits);
            return units[fieldName];
        }

        /// <summary>
        /// Installs or replaces the child as given, without the slash check the getter applies; the
        /// same object stays shared with the caller.
        /// </summary>
        public void SetChildUnits(string fieldName, ObjectUnits value)
        {
            if (units == null)
                units = new Dictionary<string, ObjectUnits>();
            units[fieldName] = value;
        }


        /// <summary>
        /// A child's "/" entry becomes the child key itself and its other keys get the child key
        /// and a slash in front; with root default "m" and this["a/b"] = "kg", the entries are
        /// "/"→"m", "a"→"m", "a/b"→"kg".
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            if(!string.IsNullOrEmpty(DefaultUnits))
                yield return new DictionaryEntry("/", DefaultUnits);
            if (units != null)
                foreach (KeyValuePair<string, ObjectUnits> data in units)
                {
                    foreach (DictionaryEntry entry in data.Value)
                    {
                        var key = entry.Key as string;
                        if(key == "/")
                            yield return new DictionaryEntry(data.Key, entry.Value);
                        else if(key.StartsWith("/"))
                            yield return new DictionaryEntry(data.Key + key, entry.Value);
                        else
                            yield return new DictionaryEntry(data.Key + "/" + key, entry.Value);
                    }
                }
        }

        /// <summary>
        /// Flattens the tree the same way as the enumerator, but through recursive ToDictionary
        /// calls; Dictionary.Add throws if two flattened paths come out the same.
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            var dictionary = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(DefaultUnits))
                dictionary.Add("/", DefaultUnits);
            if (units != null)
            {
                foreach (KeyValuePair<string, ObjectUnits> data in units)
                {
                    foreach (KeyValuePair<string, string> entry in data.Value.ToDictionary())
                    {
                        if (entry.Key == "/")
                            dictionary.Add(data.Key, entry.Value);
                        else if (entry.Key.StartsWith("/"))
                            dictionary.Add(data.Key + entry.Key, entry.Value);
                        else
                            dictionary.Add(data.Key + "/" + entry.Key, entry.Value);
                    }
                }
            }
            return dictionary;
        }


        #region IEnumerable<DictionaryEntry> Members

        /// <summary>
        /// Yields the same entries in the same order as the non-generic GetEnumerator.
        /// </summary>
        IEnumerator<DictionaryEntry> IEnumerable<DictionaryEntry>.GetEnumerator()
        {
            if (!string.IsNullOrEmpty(DefaultUnits))
                yield return new DictionaryEntry("/", DefaultUnits);
            if (units != null)
                foreach (KeyValuePair<string, ObjectUnits> data in units)
                {
                    foreach (DictionaryEntry entry in data.Value)
                    {
                        var key = entry.Key as string;
                        if (key == "/")
                            yield return new DictionaryEntry(data.Key, entry.Value);
                        else if (key.StartsWith("/"))
                            yield return new DictionaryEntry(data.Key + key, entry.Value);
                        else
                            yield return new DictionaryEntry(data.Key + "/" + key, entry.Value);
                    }
                }
        }

        #endregion

        private string DefaultUnits
        {
            get { return defaultUnits; }
            set { defaultUnits = value; }
        }

        /// <summary>
        /// Throws a general Exception for a name with a slash; otherwise returns true.
        /// </summary>
        private bool VerifyFieldName(string fieldName)
        {
            if (fieldName.Contains('/'))
                throw new Exception("Field name should not contain \"/\". Use GetChildUnits instead.");
            return true;
        }
        
    }
}
