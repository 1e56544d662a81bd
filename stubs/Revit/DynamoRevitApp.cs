// Stand-in of Dynamo for Revit's application (Dynamo.Applications.DynamoRevitApp) and the Revit application events it exposes.
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Dynamo.Applications
{
    public static class DynamoRevitApp
    {
        /// <summary>
        /// The Revit application Dynamo runs in; null on a plain Dynamo, where Revit is not there.
        /// </summary>
        public static ControlledApplication ControlledApplication { get; set; }

        /// <summary>
        /// Runs the action when Revit is idle, which here is at once; outside Revit there is no Revit to wait for.
        /// </summary>
        public static void AddIdleAction(Action action)
        {
            if (ControlledApplication == null)
                throw new InvalidOperationException("Dynamo is not running inside Revit.");
            action();
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        internal void OnDocumentChanged(Document document)
        {
            DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(document));
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document document;

        public DocumentChangedEventArgs(Document document)
        {
            this.document = document;
        }

        public Document GetDocument()
        {
            return document;
        }
    }
}
