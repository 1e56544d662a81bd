namespace Evnolio.SDK.ConnectionManager
{
    /// <summary>
    /// Whether a link transfers data once or keeps transferring it. The connection list of a CAD host toggles
    /// a link between Konstruktive and View.
    /// </summary>
    public enum ConnectionMode { Once, Constantly, Konstruktive, View }
}
