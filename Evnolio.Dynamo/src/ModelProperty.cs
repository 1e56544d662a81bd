namespace Evnolio.Dynamo
{
    /// <summary>
    /// This enum enumerates all observed properties by Model object
    /// </summary>
    public enum ModelProperty
    {
        /// <summary>
        /// Applying this value to property tells classes who observe that model that something has been chaged and the nodes needs to be forcefuly expired.
        /// </summary>
        BlockNodeRefresh,
        /// <summary>
        /// Applying this value to property tells observers that Current Project has been chaged.
        /// </summary>
        CurrentProjectId,
        /// <summary>
        /// Applying this value to property tells observers that current mode has been changed.
        /// </summary>
        CurrentMode,
        /// <summary>
        /// Aplying this value to property tells observers that warning has been generated.
        /// </summary>
        Warning,
        /// <summary>
        /// Applying this value to property tells observers to push data to evnolio cloud.
        /// </summary>
        PushData,
        /// <summary>
        /// Applying this value to property tells observers to updata node's JSON input.
        /// </summary>
        ValueJson,
        /// <summary>
        /// Applying this value to property tells observers that Evnolio filter has been changed.
        /// </summary>
        Filter,

        // The names the evaluation functions send and the nodes read for the same properties.
        Project = CurrentProjectId,
        CellId = CurrentProjectId,
        HostName = CurrentProjectId,
        Mode = CurrentMode,
        Error = Warning,
        FromEvnolioValueJson = ValueJson,
        MainValue = ValueJson,
        Mask = Filter,
        BlockRefresh = BlockNodeRefresh,
        CreationProcess = BlockNodeRefresh,
        Failed = PushData
    }
}
