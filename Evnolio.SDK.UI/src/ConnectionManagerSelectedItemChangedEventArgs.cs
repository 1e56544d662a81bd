/*
 * Event arguments for a selection in the key manager. Each one holds the selected key view model
 * and its project id. A connection-adding variant also records a ConnectionDirection.
 */
using System;
using Evnolio.SDK.ConnectionManager;

namespace Evnolio.SDK.UI
{
    public class KeyManagerSelectedItemChangedEventArgs : EventArgs
    {
        public Controls.ConnectionManager.KeyViewModel KeyViewModel { get; private set; }
        public string ProjectId { get; private set; }


        public KeyManagerSelectedItemChangedEventArgs(Controls.ConnectionManager.KeyViewModel keyViewModel, string projectId)
        {
            KeyViewModel = keyViewModel;
            ProjectId = projectId;
        }
    }
    public class AddConnectionEventArgs : KeyManagerSelectedItemChangedEventArgs
    {
        public ConnectionDirection Direction { get; private set; }
        /// <summary>
        /// Copies the key view model and project id from an existing selection event, so the new
        /// event describes the same key.
        /// </summary>
        public AddConnectionEventArgs(ConnectionDirection direction, KeyManagerSelectedItemChangedEventArgs args)
                : base(args.KeyViewModel, args.ProjectId)
        {
            Direction = direction;
        }
    }
}
