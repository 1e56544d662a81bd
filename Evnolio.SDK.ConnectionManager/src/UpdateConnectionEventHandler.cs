/*
 * Delegate type for handlers that receive a sender and UpdateConnectionEventArgs.
 */
namespace Evnolio.SDK.ConnectionManager
{
    public delegate void UpdateConnectionEventHandler(object sender, UpdateConnectionEventArgs e);
}
