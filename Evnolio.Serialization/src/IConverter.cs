namespace Evnolio.Serialization
{
    /// <summary>
    /// Provides serialization and deserialization data.
    /// </summary>
    /// <typeparam name="T">Serializing object type.</typeparam>
    public interface IConverter<T>
    {
        /// <summary>
        /// Deserializes serialization object into EvnolioObject data.
        /// </summary>
        /// <param name="data">Serialization object.</param>
        /// <param name="context"></param>
        void SetEvnolioObject(T data, object context);

        /// <summary>
        /// Serializes Evnolio Object into serialization object
        /// </summary>
        /// <returns>Serialization object.</returns>
        T GetEvnolioObject(object context);
    }
}
