/*
 * Reads the length display unit of the current Revit document and turns it into either a unit name
 * or a millimeters-per-unit factor. Both methods take the current database document from
 * DocumentManager and read its length format options. GetLinkedDocumentUnit looks the display unit
 * up in a fixed map, while GetUnitsScaleToMM picks the factor in a switch. Utils calls both only
 * when running inside Revit and catches their exceptions.
 */
using Autodesk.Revit.DB;
using RevitServices.Persistence;

using System.Collections.Generic;

namespace Evnolio.Dynamo.Converters
{
    static class RevitUnitUtils
	{
        /// <summary>
        /// Mixed display units collapse to their larger unit name, e.g. feet-and-fractional-inches
        /// maps to feet and meters-and-centimeters to meters; a display unit not listed makes the
        /// lookup throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<DisplayUnitType, string> UnitsMap = new Dictionary<DisplayUnitType, string>()
        {
            {DisplayUnitType.DUT_METERS, "meters"},
            {DisplayUnitType.DUT_DECIMAL_FEET, "feet"},
            {DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES, "feet"},
            {DisplayUnitType.DUT_FRACTIONAL_INCHES, "inches"},
            {DisplayUnitType.DUT_DECIMAL_INCHES, "inches"},
            {DisplayUnitType.DUT_DECIMETERS, "decimeters"},
            {DisplayUnitType.DUT_CENTIMETERS, "centimeters"},
            {DisplayUnitType.DUT_MILLIMETERS, "millimeters"},
            {DisplayUnitType.DUT_METERS_CENTIMETERS, "meters"},
        };

        internal static string GetLinkedDocumentUnit()
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            FormatOptions options = doc.GetUnits().GetFormatOptions(UnitType.UT_Length);
            return UnitsMap[options.DisplayUnits];
        }

        internal static double GetUnitsScaleToMM()
        {
            // The meters factor is the fallback when no format options exist.
            double unitScale = 1000.0f;

            var doc = DocumentManager.Instance.CurrentDBDocument;
            FormatOptions options = doc.GetUnits().GetFormatOptions(UnitType.UT_Length);
            if (options == null)
                return unitScale;

            switch (options.DisplayUnits)
            {
                case DisplayUnitType.DUT_METERS:
                case DisplayUnitType.DUT_METERS_CENTIMETERS:
                    unitScale = 1000.0f;
                    break;
                case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES:
                case DisplayUnitType.DUT_DECIMAL_FEET:
                    unitScale = 304.8;
                    break;
                case DisplayUnitType.DUT_DECIMAL_INCHES:
                case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                    unitScale = 25.4;
                    break;
                case DisplayUnitType.DUT_DECIMETERS:
                    unitScale = 100.0f;
                    break;
                case DisplayUnitType.DUT_CENTIMETERS:
                    unitScale = 10.0f;
                    break;
                case DisplayUnitType.DUT_MILLIMETERS:
                    unitScale = 1.0f;
                    break;
                // Any other display unit gives a factor of 1, the same as millimeters.
                default:
                    unitScale = 1.0f;
                    break;
            }

            return unitScale;
        }
    }
}
