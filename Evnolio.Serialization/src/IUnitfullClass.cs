namespace Evnolio.Serialization
{
    /// <summary>
    /// Provides unit support for object.
    /// </summary>
    public interface IUnitfullClass
    {   
        /// <summary>
        /// Units set for entire object.
        /// </summary>
        [JsonProperty("units", false)]
        ObjectUnits Units { get; set; }
        
        /// <summary>
        /// Call this method to align object.
        /// </summary>
        void ApplyUnits();
    }
}
