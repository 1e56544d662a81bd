namespace Evnolio.Dynamo
{
    /// <summary>
    /// Interface for clases that observe units changes.
    /// It defines a funtion that notifies when some units have been chaged.
    /// </summary>
    public interface IUnitObserver
    {
        /// <summary>
        /// Call this when units were changed.
        /// </summary>
        void UnitsChaged();
    }
}
