// Stand-in of the Evnolio SDK's data table of a project (Evnolio.SDK.DataTableAPI.DataTable): its cells are files of the local store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evnolio.SDK.Assets.Management;
using Evnolio.SDK.DataTableAPI.Cells;
using Evnolio.SDK.DataTableAPI.DatatableTypes;
using Evnolio.SDK.Exceptions;
using Evnolio.SDK.Types;

namespace Evnolio.SDK.DataTableAPI
{
    [Flags]
    public enum Capability
    {
        None = 0,
        WsPush = 1
    }

    public class DataTable
    {
        /// <summary>The subscribed tables per project id: each change to a project's cells is raised on all of them.</summary>
        private static readonly Dictionary<string, List<DataTable>> subscribed = new Dictionary<string, List<DataTable>>();
        private readonly Project project;

        internal DataTable(Project project)
        {
            this.project = project;
        }

        public event EventHandler<NotificationEventArgs> OnNotification;
        public event EventHandler<ErrorEventArgs> OnError;
        /// <summary>The store has no connection that drops, so this is never raised.</summary>
        public event Action OnWebSocketReconnected;

        /// <summary>Notifications are delivered (in this process).</summary>
        public Capability Capability { get { return Capability.WsPush; } }

        /// <summary>Reports the progress of each value written, up to its MaxProgress.</summary>
        public ProgressReporter ProgressTracker { get; set; }

        /// <summary>The project's cells, most recently written first.</summary>
        public List<CellInfo> Cells { get { return GetCells(); } }

        public List<CellInfo> GetCells()
        {
            lock (Store.Sync)
            {
                var folder = Open(false);
                return (Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : new string[0])
                    .Select(Store.Read<CellInfo>).OrderByDescending(c => c.Metadata.Modify.Time).ToList();
            }
        }

        public CellInfo CreateCell(string value, ClientMetadata clientMetadata)
        {
            return Create(StreamUtils.GenerateStreamFromString(value), clientMetadata);
        }

        public CellInfo CreateCell(Stream value, ClientMetadata clientMetadata)
        {
            return Create(value, clientMetadata);
        }

        public CellInfo Create(Stream value = null, ClientMetadata userMetadata = null)
        {
            CellInfo cell;
            lock (Store.Sync)
            {
                var folder = Open(true);
                var now = Store.Now();
                cell = new CellInfo
                {
                    CellId = Guid.NewGuid().ToString("N"),
                    ClientMetadata = userMetadata ?? new ClientMetadata(),
                    Metadata = new Metadata { Create = new Timestamp(now), Modify = new Timestamp(now) }
                };
                Save(folder, cell, value ?? Stream.Null);
            }
            Notify(cell, NotificationType.CellCreate, NotificationType.UpdateIds);
            return cell;
        }

        public Cell GetCell(string cellId, bool withValue, bool withInfo)
        {
            return Get(cellId, withValue, withInfo);
        }

        public Task<Cell> GetAsync(string cellId, bool withValue, bool withInfo)
        {
            return Task.Run(() => Get(cellId, withValue, withInfo));
        }

        /// <summary>Reads a cell; withValue and withInfo choose the parts the result carries.</summary>
        public Cell Get(string cellId, bool withValue, bool withInfo)
        {
            lock (Store.Sync)
            {
                var folder = Open(false);
                var cell = Find(folder, cellId);
                var path = Path.Combine(folder, cellId + ".value");
                return new Cell(withInfo ? cell : null, withValue ? new CellValue(File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]) : null);
            }
        }

        /// <summary>Writes the bytes of the stream, from its position, as the cell's value.</summary>
        public CellInfo SetCell(string cellId, Stream value)
        {
            return Set(cellId, value, null, false);
        }

        public Task<CellInfo> SetAsync(string cellId, Stream value, ClientMetadata clientMetadata, bool ignoreValue)
        {
            return Task.Run(() => Set(cellId, value, clientMetadata, ignoreValue));
        }

        public void DeleteCell(string cellId)
        {
            CellInfo cell;
            lock (Store.Sync)
            {
                var folder = Open(true);
                cell = Find(folder, cellId);
                File.Delete(Path.Combine(folder, cellId + ".json"));
                File.Delete(Path.Combine(folder, cellId + ".value"));
                project.Touch();
            }
            Notify(cell, NotificationType.CellDelete, NotificationType.UpdateIds);
        }

        /// <summary>From now on this table raises OnNotification for every change to the project's cells, whatever the type.</summary>
        public void Subscribe(NotificationType type)
        {
            project.User.CheckSignedIn();
            lock (subscribed)
            {
                List<DataTable> tables;
                if (!subscribed.TryGetValue(project.Id, out tables))
                    subscribed[project.Id] = tables = new List<DataTable>();
                if (!tables.Contains(this))
                    tables.Add(this);
            }
        }

        public void Unsubscribe()
        {
            lock (subscribed)
            {
                List<DataTable> tables;
                if (subscribed.TryGetValue(project.Id, out tables))
                    tables.Remove(this);
            }
        }

        /// <summary>Checks the session and the project, and returns the folder of its cells.</summary>
        private string Open(bool write)
        {
            project.User.CheckSignedIn();
            if (!project.Reload())
                throw new EvnolioException(string.Format("The project {0} does not exist.", project.Id));
            if (!project.HasMember(project.User.UserName) || write && project.IsReadOnly)
                throw new ForbiddenException(string.Format("The project '{0}' is read-only for this user.", project.Name));
            return Store.PathOf("projects", project.Id, "cells");
        }

        private static CellInfo Find(string folder, string cellId)
        {
            var cell = Store.Read<CellInfo>(Path.Combine(folder, cellId + ".json"));
            if (cell == null)
                throw new EvnolioException(string.Format("The key {0} does not exist.", cellId));
            if (cell.Protected)
                throw new ForbiddenException(string.Format("The key '{0}' is protected.", cell.ClientMetadata.Label));
            return cell;
        }

        /// <summary>
        /// Writes the value (unless ignoreValue) and replaces the client metadata (when given): a value
        /// write raises CellUpdate, a metadata write LABELLED and UpdateIds.
        /// </summary>
        public CellInfo Set(string cellId, Stream value, ClientMetadata clientMetadata, bool ignoreValue)
        {
            CellInfo cell;
            lock (Store.Sync)
            {
                var folder = Open(true);
                cell = Find(folder, cellId);
                if (!ignoreValue && cell.ClientMetadata.Locked)
                    throw new ForbiddenException(string.Format("The key '{0}' is locked.", cell.ClientMetadata.Label));
                if (clientMetadata != null)
                    cell.ClientMetadata = clientMetadata;
                if (!ignoreValue)
                    cell.Metadata.Modify = new Timestamp(Store.Now());
                Save(folder, cell, ignoreValue ? null : value ?? Stream.Null);
            }
            if (!ignoreValue)
                Notify(cell, NotificationType.CellUpdate);
            if (clientMetadata != null)
                Notify(cell, NotificationType.LABELLED, NotificationType.UpdateIds);
            return cell;
        }

        private void Save(string folder, CellInfo cell, Stream value)
        {
            cell.Metadata.Client = project.User.Sdk.ClientRecord();
            Store.Write(Path.Combine(folder, cell.CellId + ".json"), cell);
            if (value != null)
                File.WriteAllBytes(Path.Combine(folder, cell.CellId + ".value"), StreamUtils.Read(value,
                    value.CanSeek ? value.Length - value.Position : 0, ProgressTracker, ProgressTracker == null ? 0 : ProgressTracker.MaxProgress));
            project.Touch();
        }

        /// <summary>Raises each notification on every subscribed table of the project whose session is signed in.</summary>
        private void Notify(CellInfo cell, params NotificationType[] types)
        {
            List<DataTable> tables;
            lock (subscribed)
            {
                if (!subscribed.TryGetValue(project.Id, out tables))
                    return;
                tables = tables.Where(t => t.project.User.IsSignedIn).ToList();
            }
            foreach (var type in types)
                foreach (var table in tables)
                    table.Raise(new Notification(cell, type));
        }

        /// <summary>A handler that throws is reported through OnError; the other handlers still get the notification.</summary>
        private void Raise(Notification notification)
        {
            var handlers = OnNotification;
            if (handlers == null)
                return;
            foreach (EventHandler<NotificationEventArgs> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(this, new NotificationEventArgs(notification));
                }
                catch (Exception e)
                {
                    if (OnError != null)
                        OnError(this, new ErrorEventArgs(e));
                }
            }
        }
    }
}
