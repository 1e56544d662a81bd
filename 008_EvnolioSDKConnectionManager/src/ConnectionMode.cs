namespace Evnolio.SDK.ConnectionManager
{
    /// <summary>
    /// Whether a link transfers data once or keeps transferring it.
    /// </summary>
    public enum ConnectionMode { Once, Constantly }
}
