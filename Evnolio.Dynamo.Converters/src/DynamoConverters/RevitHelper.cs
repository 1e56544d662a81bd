/*
 * Reads the length display unit of the Revit document that is current at call time and reports it
 * either as a unit name or as millimetres per unit. The DocumentManager instance is captured once
 * when the class is initialized, but CurrentDBDocument is read on every call, so both methods
 * follow the active document. With no document, the name lookup returns an empty string and the
 * scale returns 1000.
 */
using System;
using System.Collections.Generic;
using Evnolio.SDK.Logger;
using RevitServices.Persistence;

namespace Evnolio.Dynamo.Converters.DynamoConverters
{
    public static class RevitHelper
    {
        private static RevitServices.Persistence.DocumentManager revitDocManager = RevitServices.Persistence.DocumentManager.Instance;

        private static IEvnolioLogger Logger = LogHelper.GetLogger("Evnolio.Dynamo");
        /// <summary>
        /// Several display formats collapse to one name: fractional feet-and-inches reads as feet,
        /// and meters-and-centimeters reads as meters.
        /// </summary>
        private static Dictionary<Autodesk.Revit.DB.DisplayUnitType, string> unitsMap =
            new Dictionary<Autodesk.Revit.DB.DisplayUnitType, string>()
            {
                {Autodesk.Revit.DB.DisplayUnitType.DUT_METERS, "meters"},
                {Autodesk.Revit.DB.DisplayUnitType.DUT_DECIMAL_FEET, "feet"},
                {Autodesk.Revit.DB.DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES, "feet"},
                {Autodesk.Revit.DB.DisplayUnitType.DUT_DECIMAL_INCHES, "inches"},
                {Autodesk.Revit.DB.DisplayUnitType.DUT_FRACTIONAL_INCHES, "inches"},
                {Autodesk.Revit.DB.DisplayUnitType.DUT_DECIMETERS, "decimeters"},
                {Autodesk.Revit.DB.DisplayUnitType.DUT_CENTIMETERS, "centimeters"},
                {Autodesk.Revit.DB.DisplayUnitType.DUT_MILLIMETERS, "millimeters"},
                {Autodesk.Revit.DB.DisplayUnitType.DUT_METERS_CENTIMETERS, "meters"}
            };

        /// <summary>
        /// Returns the mapped name, or an empty string when there is no document. A display unit
        /// missing from unitsMap makes the indexer throw KeyNotFoundException; the converters catch
        /// and log this and carry on with an empty unit.
        /// </summary>
        public static string GetLinkedDocumentUnit()
        {
            string result = String.Empty;
            
            Autodesk.Revit.DB.Document docDB = revitDocManager.CurrentDBDocument;
            if (docDB != null)
            {
                Autodesk.Revit.DB.Units docUnits = docDB.GetUnits();
                Autodesk.Revit.DB.FormatOptions formatOptions =
                    docUnits.GetFormatOptions(Autodesk.Revit.DB.UnitType.UT_Length);
                result = unitsMap[formatOptions.DisplayUnits];
            }

            return result;
        }

        /// <summary>
        /// Returns how many millimetres one document length unit spans; for example, feet gives
        /// 304.8, so 2 ft scales to 609.6 mm.
        /// </summary>
        public static double GetDocumentUnitsScaleToMM()
        {
            // Without a document this meter value is returned unchanged.
            double result = 1000;

            Autodesk.Revit.DB.Document docDB = revitDocManager.CurrentDBDocument;
            if (docDB != null)
            {
                Autodesk.Revit.DB.Units docUnits = docDB.GetUnits();
                Autodesk.Revit.DB.FormatOptions formatOptions =
                    docUnits.GetFormatOptions(Autodesk.Revit.DB.UnitType.UT_Length);
                switch (formatOptions.DisplayUnits)
                {
                    case Autodesk.Revit.DB.DisplayUnitType.DUT_METERS:
                    case Autodesk.Revit.DB.DisplayUnitType.DUT_METERS_CENTIMETERS:
                        result = 1000;
                        break;
                    case Autodesk.Revit.DB.DisplayUnitType.DUT_DECIMAL_FEET:
                    case Autodesk.Revit.DB.DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES:
                        result = 304.8;
                        break;
                    case Autodesk.Revit.DB.DisplayUnitType.DUT_DECIMAL_INCHES:
                    case Autodesk.Revit.DB.DisplayUnitType.DUT_FRACTIONAL_INCHES:
                        result = 25.4;
                        break;
                    case Autodesk.Revit.DB.DisplayUnitType.DUT_DECIMETERS:
                        result = 100;
                        break;
                    case Autodesk.Revit.DB.DisplayUnitType.DUT_CENTIMETERS:
                        result = 10;
                        break;
                    case Autodesk.Revit.DB.DisplayUnitType.DUT_MILLIMETERS:
                        result = 1;
                        break;
                    // An unlisted display unit is logged and treated as millimetres.
                    default:
                        Logger.Error("Invalid length unit");
                        result = 1;
                        break;
                }
            }

            return result;
        }
    }
}
