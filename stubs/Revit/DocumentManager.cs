// Stand-in of Dynamo for Revit's access to the open document (RevitServices.Persistence.DocumentManager).
using Autodesk.Revit.DB;

namespace RevitServices.Persistence
{
    public class DocumentManager
    {
        private static readonly DocumentManager instance = new DocumentManager();

        public static DocumentManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Null outside Revit, as on a plain Dynamo; a host that has a document open sets it.
        /// </summary>
        public Document CurrentDBDocument { get; set; }
    }
}
