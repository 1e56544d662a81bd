namespace Evnolio.SDK.ConnectionManager
{
    /// <summary>
    /// The state of a row of the connection list, set by the host and the list. A new row has none of these (0).
    /// Online and Editing keep the row selected; Accepted and Pending block adding another connection;
    /// EditConnectionDetails (its selection label is being edited) blocks opening the key picker.
    /// </summary>
    public enum State { Online = 1, Editing, Accepted, Pending, EditConnectionDetails }
}
