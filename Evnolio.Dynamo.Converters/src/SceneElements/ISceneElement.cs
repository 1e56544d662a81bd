/*
 * Contract for scene elements: an id, a top-level test over data, and extraction of entry
 * elements.
 */
using Autodesk.DesignScript.Geometry;

namespace Evnolio.Dynamo.Converters.SceneElements
{
    interface ISceneElement
    {
        string Id { get; set; }

        bool IsTopLevel(object[] data);

        object GetEntryElements(object[] data, CoordinateSystem parentMatrix = null);
    }
}
