using Autodesk.DesignScript.Geometry;

namespace Evnolio.Dynamo.Wrappers
{
    /// <summary>
    /// Wrapper to for serializing/deserializing Dynamo Topology
    /// </summary>
    public class TopologyWrapper
    {
        /// <summary>
        /// Get or Set Topology's string content
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Default constructor 
        /// </summary>
        /// <param name="content"></param>
        public TopologyWrapper(string content)
        {
            // The content is stored exactly as passed, with no parsing or validation, so null or
            // empty topology text survives a round trip unchanged and must be handled by whoever
            // reads it.
            Content = content;
        }
    }
}
