/*
 * Delegate type for handlers that receive a sender and SelectConnectionEventArgs.
 */
namespace Evnolio.SDK.ConnectionManager
{
    public delegate void SelectedConnectionChangedEventHandler(object sender, SelectConnectionEventArgs e);
}
