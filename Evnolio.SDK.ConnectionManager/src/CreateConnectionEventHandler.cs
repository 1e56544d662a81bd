/*
 * Delegate type for handlers that receive a sender and CreateConnectionEventArgs.
 */
namespace Evnolio.SDK.ConnectionManager
{
    public delegate void CreateConnectionEventHandler(object sender, CreateConnectionEventArgs e);
}
