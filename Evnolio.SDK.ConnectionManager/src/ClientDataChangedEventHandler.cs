/*
 * Delegate type for handlers that receive a sender and ClientDataChangedEventArgs.
 */
namespace Evnolio.SDK.ConnectionManager
{
    public delegate void ClientDataChangedEventHandler(object sender, ClientDataChangedEventArgs e);
}
