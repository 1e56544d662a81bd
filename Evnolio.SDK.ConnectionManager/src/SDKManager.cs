/*
 * Keeps a list of connections, each pointing at one cell of one user project, and moves cell data
 * between them and the project's data table. Reads and writes come in blocking and async forms.
 * Each of them updates the connection's access, update flag and last-modified date on success, and
 * on failure clears access and completes the shared progress reporter. Push subscriptions are kept
 * per project for projects with the WsPush capability, as the collection gains or loses links.
 * Incoming notifications are matched to connections by cell id and may raise DataChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static Evnolio.SDK.ConnectionManager.Exceptions;
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.DataTableAPI.Cells;
using Evnolio.SDK.Exceptions;
using Evnolio.SDK.Logger;
using Evnolio.SDK.Types;
// ReSharper disable ConvertToConstant.Local

namespace Evnolio.SDK.ConnectionManager
{
    public class SDKManager
    {
        /// <summary>
        /// Given both to the shared reporter and to the stream readers as the progress value a read
        /// works up to; failures report 100 instead.
        /// </summary>
        [NonSerialized] private const int MAX_PROGRESS = 95;
        /// <summary>
        /// Static, so every manager and every data table given it as ProgressTracker reports into
        /// this one reporter.
        /// </summary>
        [NonSerialized] public static ProgressReporter Progress = new ProgressReporter(MAX_PROGRESS);
        private readonly IEvnolioLogger log = LogHelper.GetLogger("SDK|CM|SDKManager");
        private readonly object syncRoot = new object();
        /// <summary>
        /// The constructor hooks this collection, so adds, removes and replaces here drive the push
        /// subscriptions below.
        /// </summary>
        private ObservableCollectionEx<EvnolioConnection> connections;

        /// <summary>
        /// The one delegate added to and removed from each data table's OnWebSocketReconnected, so
        /// attach and detach refer to the same callback.
        /// </summary>
        [NonSerialized] private Action reconnectCallback;
        private IEvnolioSDK sdk;

        internal SDKManager(IEvnolioSDK sdk, ObservableCollectionEx<EvnolioConnection> connections)
        {
            this.sdk = sdk;
            this.connections = connections;
            // Item changes reported through ListItemChanged go through the same action switch as
            // structural changes.
            this.connections.CollectionChanged += Connections_CollectionChanged;
            this.connections.ListItemChanged += Connections_CollectionChanged;
            reconnectCallback = WebSocketReconnected;

            // Sets initial access flags and subscriptions for links already in the collection, and
            // fires OnReconnect once at the end.
            RefreshConnections();
        }

        /// <summary>
        /// Called on every data table reconnect and also at the end of each RefreshConnections
        /// pass.
        /// </summary>
        [NonSerialized] public Action OnReconnect;

        public event EvnolioDataChangedEventHandler DataChanged;

        /// <summary>
        /// Returns the cell's content as a string read from the value stream, or an empty string if
        /// the read path never assigns it.
        /// </summary>
        public async Task<string> GetAsync(EvnolioConnection connection)
        {
            var getReturnJson = string.Empty;

            // The not-logged-in exception is thrown outside the try, so it is neither logged nor
            // wrapped, and the connection's flags stay as they were.
            if (sdk.CurrentUser != null)
                try
                {
                    // A null project list is treated like a missing project and ends in
                    // ProjectNotFoundException.
                    var project = sdk.CurrentUser.UserProjects?.FirstOrDefault(x => x.Id == connection.ProjectId);
                    if (project == null)
                        throw new ProjectNotFoundException();

                    var getReturn = await project.DataTable.GetAsync(connection.CellId, true, true);
                    // The stream is read on a pool thread, and the awaited lambda assigns the
                    // captured result before the method returns it.
                    await Task.Run(async () =>
                    {
                        getReturnJson = await StreamUtils.GetStringFromStreamAsyncWithProgress(
                            getReturn.Value.Stream,
                            getReturn.Value.StreamLength,
                            Progress,
                            MAX_PROGRESS);
                    });

                    // Records the server's modify date so later notifications can be compared
                    // against it to decide whether the cell has changed.
                    connection.ServerLastUpdatedDate = getReturn.Info.Metadata.Modify.GetDate();
                    connection.HasAccess = true;
                    connection.HasUpdates = false;
                }
                catch (Exception e)
                {
                    // The full exception goes to the log here, because the wrapped exception below
                    // is built from the message alone.
                    log.Error(e);
                    connection.HasAccess = false;
                    // ReSharper disable once ConstantConditionalAccessQualifier
                    Progress?.Report(100);
                    // Evnolio exceptions pass through unchanged, and every other failure becomes a
                    // FatalCMException.
                    if (e is EvnolioException) throw;

                    throw new FatalCMException(e.Message);
                }
            else throw new UserNotLoggedInException();

            return getReturnJson;
        }

        /// <summary>
        /// Sends the stream to the connection's cell with the shared progress reporter, then stores
        /// the returned modify date and marks the link as accessible and current.
        /// </summary>
        public async Task SetAsync(EvnolioConnection connection, Stream sourceStream, ClientMetadata clientMetadata = null, bool ignoreValue = false)
        {
            if (sdk.CurrentUser != null)
                try
                {
                    var project = sdk.CurrentUser.UserProjects?.FirstOrDefault(x => x.Id == connection.ProjectId);
                    if (project == null)
                        throw new ProjectNotFoundException();

                    // The whole upload runs on a pool thread, including the tracker assignment and
                    // the flag updates, so failures inside the lambda reach the catch through the
                    // await.
                    await Task.Run(async () =>
                    {
                        // The tracker is a property on the project's data table, so every later
                        // transfer on that table also reports into the static reporter.
                        project.DataTable.ProgressTracker = Progress;
                        var setReturn = await project.DataTable.SetAsync(connection.CellId, sourceStream, clientMetadata, ignoreValue);
                        connection.ServerLastUpdatedDate = setReturn.Metadata.Modify.GetDate();
                        connection.HasAccess = true;
                        connection.HasUpdates = false;
                    });
                }
                catch (Exception e)
                {
                    log.Error(e);
                    connection.HasAccess = false;
                    // ReSharper disable once ConstantConditionalAccessQualifier
                    Progress?.Report(100);
                    if (e is EvnolioException) throw;

                    throw new FatalCMException(e.Message);
                }
            else throw new UserNotLoggedInException();
        }

        /// <summary>
        /// Same steps as GetAsync, but the call and the stream read run on the calling thread.
        /// </summary>
        public string Get(EvnolioConnection connection)
        {
            var getReturnJson = string.Empty;

            if (sdk.CurrentUser != null)
                try
                {
                    var project = sdk.CurrentUser.UserProjects?.FirstOrDefault(x => x.Id == connection.ProjectId);
                    if (project == null)
                        throw new ProjectNotFoundException();

                    var getReturn = project.DataTable.Get(connection.CellId, true, true);
                    getReturnJson = StreamUtils.GetStringFromStreamWithProgress(
                        getReturn.Value.Stream,
                        getReturn.Value.StreamLength,
                        Progress,
                        MAX_PROGRESS);

                    connection.ServerLastUpdatedDate = getReturn.Info.Metadata.Modify.GetDate();
                    connection.HasAccess = true;
                    connection.HasUpdates = false;
                }
                catch (Exception e)
                {
                    log.Error(e);
                    connection.HasAccess = false;
                    // ReSharper disable once ConstantConditionalAccessQualifier
                    Progress?.Report(100);
                    if (e is EvnolioException) throw;

                    throw new FatalCMException(e.Message);
                }
            else throw new UserNotLoggedInException();

            return getReturnJson;
        }

        /// <summary>
        /// Blocking form of SetAsync with the same flag updates and error handling.
        /// </summary>
        public void Set(EvnolioConnection connection, Stream sourceStream, ClientMetadata clientMetadata = null, bool ignoreValue = false)
        {
            if (sdk.CurrentUser != null)
                try
                {
                    var project = sdk.CurrentUser.UserProjects?.FirstOrDefault(x => x.Id == connection.ProjectId);
                    if (project == null)
                        throw new ProjectNotFoundException();

                    project.DataTable.ProgressTracker = Progress;
                    var setReturn = project.DataTable.Set(connection.CellId, sourceStream, clientMetadata, ignoreValue);
                    connection.ServerLastUpdatedDate = setReturn.Metadata.Modify.GetDate();
                    connection.HasAccess = true;
                    connection.HasUpdates = false;
                }
                catch (Exception e)
                {
                    log.Error(e);
                    connection.HasAccess = false;
                    // ReSharper disable once ConstantConditionalAccessQualifier
                    Progress?.Report(100);
                    if (e is EvnolioException) throw;

                    throw new FatalCMException(e.Message);
                }
            else throw new UserNotLoggedInException();
        }

        /// <summary>
        /// Recomputes HasAccess for every link and attaches push handlers for each WsPush project
        /// that appears among them.
        /// </summary>
        internal void RefreshConnections()
        {
            // With no user signed in or no project list, the list is empty, so every link ends up with HasAccess
            // false.
            var userProjects = sdk.CurrentUser?.UserProjects ?? new List<Project>();
            // Project ids already subscribed in this pass, so two links to one project subscribe
            // it only once here.
            var subscribedProjects = new List<string>();

            foreach (var connection in connections)
            {
                var project = userProjects.FirstOrDefault(x => x.Id == connection.ProjectId);
                if (project != null)
                {
                    var projectCells = project.DataTable.GetCells();
                    // Access means the cell id appears in the project's cell list; a null list
                    // counts as no access.
                    connection.HasAccess = projectCells != null && projectCells.Any(x => x.CellId == connection.CellId);
                    if (project.DataTable.Capability.HasFlag(Capability.WsPush) && !subscribedProjects.Contains(connection.ProjectId))
                    {
                        project.DataTable.Subscribe(NotificationType.CREATED);
                        project.DataTable.OnWebSocketReconnected += reconnectCallback;
                        project.DataTable.OnNotification += DataTableOnNotification;
                        project.DataTable.OnError += DataTableOnError;
                        subscribedProjects.Add(connection.ProjectId);
                    }
                }
                else
                {
                    connection.HasAccess = false;
                }
            }

            // Refreshing ends like a reconnect, so OnReconnect listeners run after every refresh.
            WebSocketReconnected();
        }

        private void DataTableOnError(object sender, Evnolio.SDK.DataTableAPI.ErrorEventArgs errorEventArgs)
        {
        }

        /// <summary>
        /// Handles push notifications: every link whose cell id matches is updated under syncRoot,
        /// and DataChanged fires only where hasUpdates ends up true.
        /// </summary>
        private void DataTableOnNotification(object sender, NotificationEventArgs notificationEventArgs)
        {
            lock (syncRoot)
            {
                // The array copy lets the loop run even if the collection changes during it; the
                // lock does not guard the collection's own writers.
                var connectionsToUpdate = connections.ToArray().Where(el => el.CellId == notificationEventArgs.Notification.CellInfo.CellId);
                foreach (var connection in connectionsToUpdate)
                {
                    // Default test: the cell changed if its modify date differs from the one last
                    // stored, e.g. 10:05 against a stored 10:00 gives true.
                    var hasUpdates = notificationEventArgs.Notification.CellInfo.Metadata.Modify.GetDate() != connection.ServerLastUpdatedDate;
                    switch (notificationEventArgs.Notification.Event.Type)
                    {
                        // A deleted cell loses access, and the change is always reported even when
                        // the dates match.
                        case NotificationType.DELETED:
                            connection.HasAccess = false;
                            connection.HasUpdates = false;
                            hasUpdates = true;
                            break;
                        // Only FromEvnolio links get the flag. In Constantly mode it stays false,
                        // but DataChanged still fires when the dates differ, e.g. 10:05 against
                        // 10:00.
                        case NotificationType.MODIFIED:
                            if (connection.Direction == ConnectionDirection.FromEvnolio)
                                connection.HasUpdates = connection.Mode == ConnectionMode.Constantly ? false : hasUpdates;

                            break;
                        // A label change is always reported, and the label is copied only when
                        // client metadata is present.
                        case NotificationType.LABELLED:
                            if (notificationEventArgs.Notification.CellInfo.ClientMetadata != null)
                                connection.CellLabel = notificationEventArgs.Notification.CellInfo.ClientMetadata.Label;
                            hasUpdates = true;
                            break;
                    }

                    // Other notification types change no flags and report only when the dates
                    // differ. Handlers run while syncRoot is held.
                    if (DataChanged != null && hasUpdates)
                    {
                        DataChanged(this, new DataChangedEventArgs(connection, notificationEventArgs.Notification));
                    }
                }
            }
        }

        private void WebSocketReconnected()
        {
            if (OnReconnect != null)
            {
                OnReconnect();
            }
        }

        /// <summary>
        /// Keeps one subscription per project: subscribe when the first link to a project arrives
        /// and unsubscribe when the last one leaves.
        /// </summary>
        private void Connections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sdk.CurrentUser == null) return;

            var projects = sdk.CurrentUser.UserProjects;
            // Without a user or a project list no subscription is changed, so links added or
            // removed now are handled only by a later RefreshConnections.
            if (projects == null) return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var addedItems = e.NewItems.OfType<EvnolioConnection>();
                    foreach (var item in addedItems)
                    {
                        // Skips projects the user does not have. It also skips when more than one
                        // link carries this project id, since that count includes the new item
                        // once the collection holds it.
                        if (projects.All(x => x.Id != item.ProjectId) || connections.Count(x => x.ProjectId == item.ProjectId) > 1)
                            continue;

                        var project = projects.FirstOrDefault(x => x.Id == item.ProjectId);
                        if (project != null && project.DataTable.Capability.HasFlag(Capability.WsPush))
                        {
                            project.DataTable.Subscribe(NotificationType.CREATED);
                            project.DataTable.OnNotification += DataTableOnNotification;
                            project.DataTable.OnError += DataTableOnError;
                            project.DataTable.OnWebSocketReconnected += reconnectCallback;
                        }

                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        // Lazy query, so each Contains below sees the collection as it is at that
                        // moment.
                        var ids = connections.Select(x => x.ProjectId);
                        foreach (EvnolioConnection item in e.OldItems)
                        {
                            // A project is dropped only when no remaining link references it, e.g.
                            // removing one of two links to a project leaves its subscription in
                            // place.
                            if (!ids.Contains(item.ProjectId))
                            {
                                var project = projects.FirstOrDefault(x => x.Id == item.ProjectId);
                                if (project != null && project.DataTable.Capability.HasFlag(Capability.WsPush))
                                {
                                    project.DataTable.Unsubscribe();
                                    project.DataTable.OnNotification -= DataTableOnNotification;
                                    project.DataTable.OnError -= DataTableOnError;
                                    project.DataTable.OnWebSocketReconnected -= reconnectCallback;
                                }
                            }
                        }
                    }

                    break;

                case NotifyCollectionChangedAction.Replace:

                    // Replace first drops subscriptions of old projects that no link uses any more.
                    // It then subscribes new projects that no link used before, so a project that
                    // stays keeps its single subscription.
                    if (e.NewItems != null)
                    {
                        var newIds = connections.Select(x => x.ProjectId);
                        foreach (EvnolioConnection item in e.OldItems)
                        {
                            if (!newIds.Contains(item.ProjectId))
                            {
                                var project = projects.FirstOrDefault(x => x.Id == item.ProjectId);
                                if (project != null && project.DataTable.Capability.HasFlag(Capability.WsPush))
                                {
                                    project.DataTable.Unsubscribe();
                                    project.DataTable.OnNotification -= DataTableOnNotification;
                                    project.DataTable.OnError -= DataTableOnError;
                                    project.DataTable.OnWebSocketReconnected -= reconnectCallback;
                                }
                            }
                        }
                    }

                    if (e.OldItems != null)
                    {
                        // Ids the project had before the replace: the current links without the
                        // new items, plus the replaced items, so a new item subscribes only a
                        // project absent before.
                        var oldIds = connections.Except(e.NewItems.OfType<EvnolioConnection>()).Concat(e.OldItems.OfType<EvnolioConnection>()).Select(x => x.ProjectId);
                        foreach (EvnolioConnection item in e.NewItems)
                        {
                            if (!oldIds.Contains(item.ProjectId))
                            {
                                var project = projects.FirstOrDefault(x => x.Id == item.ProjectId);
                                if (project != null && project.DataTable.Capability.HasFlag(Capability.WsPush))
                                {
                                    project.DataTable.Subscribe(NotificationType.CREATED);
                                    project.DataTable.OnNotification += DataTableOnNotification;
                                    project.DataTable.OnError += DataTableOnError;
                                    project.DataTable.OnWebSocketReconnected += reconnectCallback;
                                }
                            }
                        }
                    }

                    break;
            }
        }
    }
}
