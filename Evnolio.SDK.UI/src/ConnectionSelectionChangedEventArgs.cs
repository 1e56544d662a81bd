/*
 * Event arguments for connection selection. The base type carries the selected EvnolioConnection
 * and whether a double click chose it. The connection-manager subclass also holds the view model
 * that wraps that connection.
 */
using System;
using Evnolio.SDK.ConnectionManager;

namespace Evnolio.SDK.UI
{
    public class ActiveConnectionSelectionChangedEventArgs : EventArgs
    {
        public EvnolioConnection EvnolioConnection { get; private set; }
        /// <summary>
        /// A double-click selection can be told apart from an ordinary one through this flag.
        /// </summary>
        public bool IsDoubleClickSelection { get; private set; }

        public ActiveConnectionSelectionChangedEventArgs(EvnolioConnection evnolioConnection, bool isDoubleClickSelection)
        {
            EvnolioConnection = evnolioConnection;
            IsDoubleClickSelection = isDoubleClickSelection;
        }
    }

    public class ConnectionManagerSelectedItemChangedEventArgs : ActiveConnectionSelectionChangedEventArgs
    {
        public EvnolioConnectionViewModel ConnectionViewModel { get; private set; }
        /// <summary>
        /// This value is only stored here. It is passed through to whatever handles the event.
        /// </summary>
        public bool FireSelectionEvent { get; private set; }

        /// <summary>
        /// A null connectionViewModel gives the base a null EvnolioConnection instead of throwing.
        /// Handlers must allow for both being null.
        /// </summary>
        public ConnectionManagerSelectedItemChangedEventArgs(EvnolioConnectionViewModel connectionViewModel, bool isDoubleClickSelection, bool fireSelectionEvent)
            : base(connectionViewModel?.EvnolioConnection, isDoubleClickSelection)
        {
            ConnectionViewModel = connectionViewModel;
            FireSelectionEvent = fireSelectionEvent;
        }
    }
}
