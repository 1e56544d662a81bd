/*
 * Delegate type for handlers that receive a sender and RemoveConnectionEventArgs.
 */
namespace Evnolio.SDK.ConnectionManager
{
    public delegate void RemoveConnectionEventHandler(object sender, RemoveConnectionEventArgs e);
}
