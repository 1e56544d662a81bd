namespace Evnolio.Serialization
{
    /// <summary>
    /// Provides composite serialization and deserialization. Composite means that serialization and deserialization provides with value and units for object globally.
    /// </summary>
    /// <typeparam name="U">Type of objects</typeparam>
    public interface ICompositeConverter<U>
    {
        /// <summary>
        /// Serializes Evnolio Object into serialization object
        /// </summary>
        /// <returns>Serialization object.</returns>
        U GetSerializationObject();
        
        /// <summary>
        /// Deserializes serialization object into EvnolioObject data.
        /// </summary>
        /// <param name="data">Serialization object.</param>
        void SetSerializationObject(U data);
    }
}
