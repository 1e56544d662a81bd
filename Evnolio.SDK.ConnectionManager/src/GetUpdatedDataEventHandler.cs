/*
 * Delegate type for handlers that receive a sender and GetUpdatedDataEventArgs.
 */
namespace Evnolio.SDK.ConnectionManager
{
    public delegate void GetUpdatedDataEventHandler(object sender, GetUpdatedDataEventArgs e);
}
