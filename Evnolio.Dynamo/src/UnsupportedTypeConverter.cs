/*
 * Serializer that claims DesignScript entities and primitive values for writing only in order to
 * reject them: Serialize throws UnsupportedTypeException naming the value's type. CanRead is
 * always false, and Deserialize throws NotSupportedException.
 */
using Autodesk.DesignScript.Geometry;
using Evnolio.Serialization;
using Evnolio.Serialization.Serializers;
using System;

namespace Evnolio.Dynamo
{
    public class UnsupportedTypeConverter : CustomSerializer
    {
        #region Deserialize

        public override bool CanRead(object value, Type t)
        {
            return false;
        }

        #endregion

        #region Serialize

        /// <summary>
        /// Any DesignScriptEntity subtype matches, not only exact geometry types.
        /// </summary>
        public override bool CanWrite(object value)
        {
            return value is DesignScriptEntity || value.GetType().IsPrimitive;
        }

        public override string Serialize(object data, SerializationSettings settings, SerializationErrorHandler onError, object context = null)
        {
            throw new UnsupportedTypeException(Properties.Resources.NotSupportedType, data.GetType());
        }

        public override object Deserialize(object json, Type t, ObjectUnits units, SerializationSettings settings, SerializationErrorHandler onError, object context = null)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
