/*
 * Reads unit settings out of a dictionary-shaped value and passes units down to child members.
 */
using System.Collections;
using System.Collections.Generic;

namespace Evnolio.Serialization
{
    public static class UnitsParser
    {
        public static ObjectUnits GetUnitsForObject(object value)
        {
            ObjectUnits result = null;
            IDictionary<string, object> dict = value as IDictionary<string, object>;
            object unitsObj;

            // A "units" key yields an ObjectUnits even when its value is not a string-keyed
            // dictionary, which leaves the result empty; a missing key or non-dictionary input
            // returns null.
            if ((dict != null) && (dict.TryGetValue("units", out unitsObj)))
            {
                IDictionary<string, object> unitsDict = unitsObj as IDictionary<string, object>;
                result = new ObjectUnits();

                if (unitsDict != null)
                {
                    foreach (var pair in unitsDict)
                    {
                        // A value that is not a string is stored as null.
                        result[pair.Key] = pair.Value as string;
                    }
                }
            }

            return result;
        }

        public static ObjectUnits SafeGetChildUnits(this ObjectUnits value, string fieldName)
        {
            // A null parent gives null child units, so callers can chain lookups without checking.
            if (value == null)
            {
                return null;
            }

            return value.GetChildUnits(fieldName);
        }
    }
}
