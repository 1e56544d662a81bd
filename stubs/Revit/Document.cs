// Stand-in of the Revit API's document and its length display units (Autodesk.Revit.DB).
using Dynamo.Applications;

namespace Autodesk.Revit.DB
{
    public enum UnitType
    {
        UT_Length,
    }

    public enum DisplayUnitType
    {
        DUT_METERS,
        DUT_CENTIMETERS,
        DUT_MILLIMETERS,
        DUT_DECIMAL_FEET,
        DUT_FEET_FRACTIONAL_INCHES,
        DUT_FRACTIONAL_INCHES,
        DUT_DECIMAL_INCHES,
        DUT_METERS_CENTIMETERS,
        DUT_DECIMETERS,
    }

    /// <summary>
    /// A document whose only content so far is the unit its lengths are shown in.
    /// </summary>
    public class Document
    {
        private Units units;

        public Document(DisplayUnitType lengthUnits)
        {
            units = new Units(new FormatOptions(lengthUnits));
        }

        public Units GetUnits()
        {
            return units;
        }

        /// <summary>
        /// Takes the units on; the change is committed at once, so the Revit application Dynamo
        /// runs in raises DocumentChanged.
        /// </summary>
        public void SetUnits(Units units)
        {
            this.units = units;
            DynamoRevitApp.ControlledApplication?.OnDocumentChanged(this);
        }
    }

    public class Units
    {
        private FormatOptions lengthOptions;

        internal Units(FormatOptions lengthOptions)
        {
            this.lengthOptions = lengthOptions;
        }

        /// <summary>
        /// Length is the only unit type so far.
        /// </summary>
        public FormatOptions GetFormatOptions(UnitType unitType)
        {
            return lengthOptions;
        }

        public void SetFormatOptions(UnitType unitType, FormatOptions options)
        {
            lengthOptions = options;
        }
    }

    public class FormatOptions
    {
        public FormatOptions(DisplayUnitType displayUnits)
        {
            DisplayUnits = displayUnits;
        }

        public DisplayUnitType DisplayUnits { get; private set; }
    }
}
