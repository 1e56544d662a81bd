// Stand-in of the Evnolio SDK's table notifications (Evnolio.SDK.DataTableAPI), raised in this process when the local store changes.
using System;

namespace Evnolio.SDK.DataTableAPI
{
    /// <summary>
    /// The kinds of notification. Names that the SDK's callers use for the same kind share its value.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>Every kind (the subscription); never raised itself.</summary>
        All = 0,
        /// <summary>A cell was created.</summary>
        CellCreate = 1,
        Add = CellCreate,
        CREATED = CellCreate,
        /// <summary>A cell was deleted.</summary>
        CellDelete = 2,
        Remove = CellDelete,
        DELETED = CellDelete,
        /// <summary>A cell's value was written.</summary>
        CellUpdate = 3,
        MODIFIED = CellUpdate,
        /// <summary>A cell's client metadata (label, description, locked) was written.</summary>
        LABELLED = 4,
        Update = LABELLED,
        /// <summary>The project's key list changed (a cell created, deleted or relabelled); raised after those.</summary>
        UpdateIds = 5,
        Data = UpdateIds,
    }

    public class CellEvent
    {
        internal CellEvent(NotificationType type)
        {
            Type = type;
        }

        public NotificationType Type { get; private set; }
    }

    public class Notification
    {
        internal Notification(CellInfo cellInfo, NotificationType type)
        {
            CellInfo = cellInfo;
            CellEvent = new CellEvent(type);
        }

        /// <summary>The cell as it is after the change (as it was, for a deletion).</summary>
        public CellInfo CellInfo { get; private set; }
        public CellEvent CellEvent { get; private set; }
        public CellEvent Event { get { return CellEvent; } }
    }

    public class NotificationEventArgs : EventArgs
    {
        internal NotificationEventArgs(Notification notification)
        {
            Notification = notification;
        }

        public Notification Notification { get; private set; }
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }
}
