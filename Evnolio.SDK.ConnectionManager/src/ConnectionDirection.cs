namespace Evnolio.SDK.ConnectionManager
{
    /// <summary>
    /// Direction data moves over a link: ToEvnolio or FromEvnolio. The SDK UI library's connection list names
    /// them from the host's side: Read (the host's data is read and sent) and Write (it is written into the host).
    /// </summary>
    public enum ConnectionDirection { ToEvnolio, FromEvnolio, Read = ToEvnolio, Write = FromEvnolio }
}
