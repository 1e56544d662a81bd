/*
 * Delegate type for handlers that receive a sender and DataChangedEventArgs.
 */
namespace Evnolio.SDK.ConnectionManager
{
    public delegate void EvnolioDataChangedEventHandler(object sender, DataChangedEventArgs e);
}
