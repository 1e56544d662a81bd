namespace Evnolio.SDK.ConnectionManager
{
    /// <summary>
    /// Direction data moves over a link: ToEvnolio or FromEvnolio.
    /// </summary>
    public enum ConnectionDirection { ToEvnolio, FromEvnolio }
}
