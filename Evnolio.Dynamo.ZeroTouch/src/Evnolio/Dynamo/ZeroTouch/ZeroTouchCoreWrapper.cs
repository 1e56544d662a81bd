using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dynamo.Graph.Nodes;
using Dynamo.ViewModels;
using Evnolio.Dynamo.Converters;
using Evnolio.Dynamo.ZeroTouch.Properties;
using Evnolio.Serialization;
using Evnolio.SDK;
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.DataTableAPI.DatatableTypes;
using Evnolio.SDK.Exceptions;
using Autodesk.DesignScript.Runtime;

namespace Evnolio.Dynamo.ZeroTouch
{
    [IsVisibleInDynamoLibrary(false)]
    public static class ZeroTouchCoreWrapper
    {
        /// <summary>
        /// Field it's needed for logging.
        /// </summary>
        private static readonly Logger.ILogger Logger = Evnolio.Logger.LogHelper.GetLogger(Resources.DyLog);

        private const string clientDataMainFile = "HostProgramMainFile";

        /// <summary>
        /// Both dictionaries are keyed by node GUID; nodes register their delegates here, and an
        /// unregistered GUID makes every get or update a no-op.
        /// </summary>
        private static Dictionary<string, Action<ModelProperty, string>> updateModelValueDictionary =
            new Dictionary<string, Action<ModelProperty, string>>();

        private static Dictionary<string, Func<ModelProperty, object>> getModelValueDictionary =
            new Dictionary<string, Func<ModelProperty, object>>();

        /// <summary>
        /// Gets the current Dynamo's context
        /// </summary>
        public static DynamoViewModel CurrentDynamoViewModel { get; set; }

        /// <summary>
        /// Dictianory with delegates to update Model state
        /// </summary>
        public static Dictionary<string, Action<ModelProperty, string>> UpdateModelValueDictionary
        {
            get { return updateModelValueDictionary; }
        }

        /// <summary>
        /// Dictianory with delegates to get Model state
        /// </summary>
        public static Dictionary<string, Func<ModelProperty, object>> GetModelValueDictionary
        {
            get { return getModelValueDictionary; }
        }

        /// <summary>
        /// Method asks sdk to get the workspace's rows and cells from a cloud and pass it.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<CellWrapper> GetProjectCells(string filter, string randomguid, string nodeGuid, string projectId)
        {
            Logger.Info("GetProjectCells|Getting cells for output");
            // check that logon was performed
            if (!SDKHolder.Instance.IsLoggedIn)
                return new List<CellWrapper>();
            // The filter is stored on the node even when the project is missing, so the node keeps
            // the user's choice.
            UpdateModelValue(nodeGuid, ModelProperty.Filter, filter);

            var project = SDKHolder.Instance.Projects.FirstOrDefault(p=>p.Id == projectId);
            if (project == null)
                return new List<CellWrapper>();
            try
            {
                // The cells are read and sorted here, once, so a failure to read them is caught
                // below and every consumer of resultRows gets the same list.
                var resultRows = project.DataTable.Cells
                    .Select(c => new CellWrapper(project, c))
                    .OrderByDescending(el => el.Cell.Metadata.Modify.GetDate()).ToList();
                SDKHolder.Instance.SetProjectCells(project, resultRows);
                UpdateModelValue(nodeGuid, ModelProperty.Error, "");
                return resultRows;           
            }
            catch (Exception e)
            {
                // Only cloud, network and authorization failures are shown on the node; other
                // exceptions are just logged and the previous error text stays.
                if (e is UnathorizedException || e is EvnolioException || e is NetworkException)
                    UpdateModelValue(nodeGuid, ModelProperty.Error, e.Message);

                Logger.Error(e);
            }
            return new List<CellWrapper>();
        }

        /// <summary>
        /// Method returns current mode based on states
        /// </summary>
        /// <param name="mode">Field which sets properly mode. Expected values: Pull, Push, Bidirection</param>
        /// <returns></returns>
        public static string GetMode(string mode)
        {
            // The mode string is passed back unchanged.
            return mode;
        }

        /// <summary>
        /// Method gets json string from Evnolio cloud, deserialize it and pass to Dynamo new nodes 
        /// </summary>
        /// <returns></returns>
        public static object GetFromEvnolioData(IEnumerable<CellWrapper> cellsWrapper,
                                      string strMode, string filter, string guid, string currentCellId,
                                      string nodeGuid)
        {
            // check that logon was performed
            if (cellsWrapper == null || !SDKHolder.Instance.IsLoggedIn)
                return new List<object>();
            UpdateModelValue(nodeGuid, ModelProperty.Filter, filter);
            UpdateModelValue(nodeGuid, ModelProperty.Mode, strMode);
            var cell = cellsWrapper.FirstOrDefault();
            if (cell == null)
            {
                UpdateModelValue(nodeGuid, ModelProperty.HostName, string.Empty);
                return new List<object>();
            }
            UpdateModelValue(nodeGuid, ModelProperty.HostName, cell.Project.Id);

            // The chosen cell is looked up only after HostName has been set from the first cell,
            // so HostName is reported even when currentCellId matches nothing; an unknown or null
            // cell id yields an empty list with no error set.
            var currentCellWrapper = cellsWrapper.FirstOrDefault(c => c.Cell.CellId ==  currentCellId);
            if (currentCellWrapper == null || strMode == null)
            {
                return new List<object>();
            }
            Mode mode;
            // TryParse leaves mode at the enum's default when strMode does not parse, so an
            // unrecognised mode string behaves as that default value.
            Enum.TryParse(strMode, out mode);
            
            var json = string.Empty;
            // The cached JSON for this node is the starting value; when nodeGuid has no entry,
            // TryGetValue sets json to null, which the empty check below turns into an empty
            // result.
            SDKHolder.Instance.GuidsValueJson.TryGetValue(nodeGuid, out json);
            // When Run button is pressed - it's needed to refresh data to get from a datatable.
            if (mode == Mode.Push || SDKHolder.Instance.GuidsPullData.Contains(nodeGuid))
            {
                try
                {
                    // Content is fetched from the cloud only in Push mode or when this node has a
                    // pending pull request; otherwise the cached JSON is reused so graph reruns do
                    // not hit the network.
                    var dataCell = currentCellWrapper.Project.DataTable.GetCell(currentCellWrapper.Cell.CellId, true, true);
                    using (var stream = dataCell.Value.Stream)
                        json = stream.GetStringFromStream();
                }
                catch (ForbiddenException e)
                {
                    Logger.Error(e);
                    UpdateModelValue(nodeGuid, ModelProperty.Error, Resources.FromEvnolioProtectedKeyException);
                    return new List<object>();
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                    UpdateModelValue(nodeGuid, ModelProperty.Error, e.Message);
                    return new List<object>();
                }
                UpdateModelValue(nodeGuid, ModelProperty.MainValue, json);
                // The pending pull flag is cleared only after a successful fetch, so a failed
                // download leaves it set and the next run tries again.
                SDKHolder.Instance.GuidsPullData.Remove(nodeGuid);
            }
            if (string.IsNullOrEmpty(json))
                return new List<object>();
            
            try
            {
                // Deserialization errors are absorbed by OnDeserializationError, which substitutes
                // the raw JSON for the failing value, so partial data still reaches the graph
                // instead of failing the whole result.
                var result = SerializationUtil.Deserialize(json, OnDeserializationError, currentCellWrapper.Project);
                if (result == null)
                    return new List<object>();
                UpdateModelValue(nodeGuid, ModelProperty.Error, "");
                return result.Value;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                UpdateModelValue(nodeGuid, ModelProperty.Error, e.Message);
            }
            return new List<object>();
        }

        /// <summary>
        /// Method that pass data from Dynamo to Evnolio cloud
        /// </summary>
        /// <param name="value">Json value which is need to upload.</param>
        /// <returns>Returns guid</returns>
        public static object ToEvnolio(IEnumerable<CellWrapper> cellsWrapper, string strMode,
            [ArbitraryDimensionArrayImport] object value, string filter,
            bool shouldPushData, string currentCellId, string nodeGuid, string randomGuid)
        {
            if (cellsWrapper == null || !SDKHolder.Instance.IsLoggedIn)
                return new List<object>();
            UpdateModelValue(nodeGuid, ModelProperty.Filter, filter);

            // A node with no registered getter reads as false here, since GetModelValue falls back
            // to default(bool).
            var blockNodeRunning = GetModelValue<bool>(nodeGuid, ModelProperty.CreationProcess);
            if (blockNodeRunning)
            {
                // CreationProcess == true means this node was created with Copy-Paste operation and
                // it doesn't need to be pushed to a cloud. Because of this we just ignore and reset the property.
                UpdateModelValue(nodeGuid, ModelProperty.CreationProcess, "false");
                return new List<object>();
            }

            UpdateModelValue(nodeGuid, ModelProperty.Mode, strMode);

            var cell = cellsWrapper.FirstOrDefault();
            if (cell == null)
            {
                UpdateModelValue(nodeGuid, ModelProperty.HostName, string.Empty);
                return new List<object>();
            }
            UpdateModelValue(nodeGuid, ModelProperty.HostName, cell.Project.Id);

            var currentCellWrapper = cellsWrapper.FirstOrDefault(c => c.Cell.CellId == currentCellId);
            if (currentCellWrapper == null)
            {
                return new List<object>();
            }

            Mode mode;
            Enum.TryParse(strMode, out mode);
            // The push happens in Push mode or on an explicit request; the request flag is reset
            // before uploading, so a failed push is not retried automatically.
            if (mode == Mode.Push || shouldPushData)
            {
                if (shouldPushData)
                {
                    UpdateModelValue(nodeGuid, ModelProperty.PushData, "false");
                }

                var resultSetValueString = string.Empty;
                try
                {
                    // convert values to json
                    // saving file name
                    SerializationErrorHandler handler = (object context, SeriazationErrorArgs args) =>
                    {
                        // Only unsupported-type failures are skipped, with the value replaced by
                        // null and the type message reported; other serialization errors are left
                        // unhandled and are caught below as a serialization failure.
                        if (args.InnerException.InnerException is UnsupportedTypeException)
                        {
                            args.Handled = true; //Continue serialization. Otherwise muliple errors of this kind can be raised
                            args.Value = null; //It can set any value;
                            UpdateModelValue(nodeGuid, ModelProperty.Error, args.InnerException.InnerException.Message);
                            resultSetValueString = args.InnerException.InnerException.Message;
                        }
                    };
                    // The document name is recorded before every upload so the client data sent
                    // with the push names the current file.
                    SetDocumentName();
                    Stream stream = null;
                    try
                    {
                        stream = SerializationUtil.Serialize(value, handler);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                        resultSetValueString = string.Format("Failed to serialize data. Details: {0}", e.Message);
                    }

                    // upload jsonString to Evnolio cloud
                    if (stream != null)
                        currentCellWrapper.Project.DataTable.SetCell(currentCellId, stream);
                }
                catch (ForbiddenException e)
                {
                    Logger.Error(e);
                    resultSetValueString = Resources.ToEvnolioProtectedKeyException;
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                    resultSetValueString = e.Message;
                }

                // Any earlier error is always overwritten here; an empty string after a successful
                // upload of supported values clears it.
                UpdateModelValue(nodeGuid, ModelProperty.Error, resultSetValueString);
            }
            return new List<object>();
        }

        /// <summary>
        /// Method returns a workspace's name 
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentWorkspaceName()
        {
            if (CurrentDynamoViewModel == null)
                return string.Empty;
            var path = CurrentDynamoViewModel.Model.CurrentWorkspace.FileName;
            // Unsaved workspaces have no file name, so the workspace's display name is used
            // instead.
            if (string.IsNullOrEmpty(path))
                return CurrentDynamoViewModel.Model.CurrentWorkspace.Name;
            try
            {
                // Only the file name is kept, e.g. a path ending in "Tower.dyn" yields
                // "Tower.dyn"; a path with invalid characters yields an empty name.
                return Path.GetFileName(path);
            }
            catch (ArgumentException e)
            {
                Logger.Error("GetCurrentWorkspaceName", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns list of nodes of current workspace
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<NodeModel> GetCurrentWorkspaceNodes()
        {
            if (CurrentDynamoViewModel == null)
                return new NodeModel[] { };
            return CurrentDynamoViewModel.Model.CurrentWorkspace.Nodes;
        }

        /// <summary>
        /// Sets the client data pairs for current document. Must be called when current document name has changed.
        /// This call is used in Evnolio console to prompt for missing data from the cloud
        /// </summary>
        public static void SetDocumentName()
        {
            var docName = GetCurrentWorkspaceName();
            if (!string.IsNullOrEmpty(docName))
                SDKHolder.Instance.EvnolioSDK.AdditionalClientData[clientDataMainFile] = docName;
        }
        
        private static void UpdateModelValue(string nodeGuid, ModelProperty propertyName, string value)
        {
            // Nodes that registered no update delegate are silently skipped, so status updates for
            // them are lost.
            if (!UpdateModelValueDictionary.Keys.Contains(nodeGuid))
                return;

            UpdateModelValueDictionary[nodeGuid](propertyName, value);
        }

        private static T GetModelValue<T>(string nodeId, ModelProperty property)
        {
            try
            {
                if (GetModelValueDictionary.Keys.Contains(nodeId))
                {
                    // A value that cannot be cast to T is logged and treated as default(T) instead
                    // of stopping the run.
                    return (T)GetModelValueDictionary[nodeId](property);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return default(T);
        }

        private static void OnDeserializationError(object context, SeriazationErrorArgs args)
        {
            // The raw JSON replaces the value that could not be deserialized, and marking it
            // handled lets deserialization continue.
            args.Value = args.Json;
            args.Handled = true;
        }
    }
}
