/*
 * Tracks the length display units of the Revit document and tells registered observers when they
 * change. The first IsUnderRevit call tries StartWatching and caches the outcome, so the
 * DocumentChanged handler is attached at most once. Observers are accepted only when that attempt
 * succeeded. The handler compares each changed document's length units with the cached value and,
 * on a difference, notifies observers and then stores the new value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using Dynamo.Applications;

using RevitServices.Persistence;

using Action = System.Action;

namespace Evnolio.Dynamo
{
    public static class RevitUnitsWatcher
    {
        private static short cachedUnitSystem;
        private static bool? isUnderRevit;

        private static readonly List<IUnitObserver> Observers = new List<IUnitObserver>();

        public static bool IsUnderRevit()
        {
            if (isUnderRevit.HasValue) return isUnderRevit.Value;
            try
            {
                StartWatching();
                isUnderRevit = true;
            }
            catch(Exception)
            {
                isUnderRevit = false;
            }
            
            return isUnderRevit.Value;
        }

        public static void RegisterObserver(IUnitObserver observer)
        {
            if(!IsUnderRevit()) return;
            if(Observers.Contains(observer)) return;
            Observers.Add(observer);
        }

        public static void UnregisterObserver(IUnitObserver observer)
        {
            if (!Observers.Contains(observer)) return;
            Observers.Remove(observer);
        }

        private static void StartWatching()
        {
            // The subscription is queued as an idle action; any exception thrown while queuing it
            // or reading the document propagates and makes IsUnderRevit report false.
            DynamoRevitApp.AddIdleAction(()=>
            {
                DynamoRevitApp.ControlledApplication.DocumentChanged += ApplicationDocumentChanged;
            });
            var doc = DocumentManager.Instance.CurrentDBDocument;
            if (doc == null) return;
            // Seeds the cache with the current length units so the first DocumentChanged notifies
            // only on a real change; with no open document the cache keeps its default of zero.
            var options = doc.GetUnits().GetFormatOptions(UnitType.UT_Length);
            if (options == null) return;
            cachedUnitSystem = (short)options.DisplayUnits;
        }

        private static void ApplicationDocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
        {
            var document = e.GetDocument();
            if (document == null) return;
            var options = document.GetUnits().GetFormatOptions(UnitType.UT_Length);
            if (options == null) return;
            if ((short)options.DisplayUnits == cachedUnitSystem)
            {
                return;
            }

            NotifyObservers();
            cachedUnitSystem = (short)options.DisplayUnits;
        }

        private static void NotifyObservers()
        {
            foreach (var observer in Observers)
            {
                observer.UnitsChaged();
            }
        }
    }
}
