/*
 * Delegate type for handlers that receive a sender and SendReceiveEventArgs.
 */
namespace Evnolio.SDK.ConnectionManager
{
    public delegate void SendReceiveEventHandler(object sender, SendReceiveEventArgs e);
}
