namespace Evnolio.Dynamo
{
    /// <summary>
    /// Defines operation regimes of Evnolio Dynamo
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// Evnolio node will put data in cloud only once.
        /// </summary>
        Once,
        /// <summary>
        /// Evnolio node will put latest date in cloud every time Dynamo evealuates graph
        /// </summary>
        Constantly,

        // The names the nodes, their views and the evaluation functions use for the same two regimes.
        OnlyOnceOnCreation = Once,
        Key = Once,
        UsingKey = Once,
        Import = Once,
        SelectCell = Once,
        AlwaysUpToDate = Constantly,
        Stream = Constantly,
        Push = Constantly,
        Export = Constantly
    }
}
