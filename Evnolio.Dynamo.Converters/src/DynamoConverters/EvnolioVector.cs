/*
 * Converts a Dynamo Vector into a three-element coordinate list plus an optional units map for
 * serialization. Setting EvnolioObject copies X, Y and Z and records the current Revit document
 * length unit under "coords". Reading EvnolioObject builds a new Vector from Coords, which must
 * hold at least three values. ApplyUnits converts Coords from the recorded unit to the current
 * document's unit, and SerializationObject always returns this instance.
 */
using Evnolio.SDK.Serialization;
using Autodesk.DesignScript.Geometry;
using System.Collections.Generic;
using Newtonsoft.Json;
using Evnolio.SDK.Logger;
using Evnolio.Dynamo.Converters.Properties;
using System;
using System.Xml.Serialization;

namespace Evnolio.Dynamo.Converters.DynamoConverters
{
    [EvnolioType("vector", typeof(Vector))]
    public class EvnolioVector : IEvnolioConverter
    {
        IEvnolioLogger Logger = LogHelper.GetLogger(Resources.DyLog);

        [JsonProperty("coords")]
        public List<double> Coords { get; set; }

        [JsonProperty("primitive")]
        public string Primitive
        {
            get { return "vector"; }

        }

        [JsonProperty("units",NullValueHandling=NullValueHandling.Ignore)]
        [XmlIgnore]
        public Dictionary<string, string> Units
        {
            get;
            set;
        }

        [XmlIgnore]
        [JsonIgnore]
        public object EvnolioObject
        {
            get
            { 
                return Vector.ByCoordinates(Coords[0],Coords[1], Coords[2]);
            }

            set
            {
                // Values that are not a Vector are ignored and leave Coords and Units unchanged.
                Vector p = value as Vector;

                if (p != null)
                {
                    this.Coords = new List<double> {p.X, p.Y, p.Z};
                    String revitDocUnit = String.Empty;
                    // A failed lookup is logged and leaves revitDocUnit empty, so no units map is
                    // written.
                    try
                    {
                        revitDocUnit = RevitHelper.GetLinkedDocumentUnit();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                    if (!String.IsNullOrEmpty(revitDocUnit))
                    {
                        Units = new Dictionary<string, string>();
                        // Coords field name. Always have "coords" value
                        Units.Add("coords", revitDocUnit);
                    }
                }
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public object SerializationObject
        {
            get { return this; }
            set { }
        }

        public void ApplyUnits()
        {
            String revitDocUnit = String.Empty;
            try
            {
                revitDocUnit = RevitHelper.GetLinkedDocumentUnit();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            // Returns without change when the document unit is unavailable or there is no units
            // map; a missing coords entry also leaves Coords untouched.
            if (String.IsNullOrEmpty(revitDocUnit) || this.Units == null)
            {
                return;
            }
            String coordsUnit = String.Empty;

            // Coords field name. Always have "coords" value
            this.Units.TryGetValue("coords", out coordsUnit);
            if (!String.IsNullOrEmpty(coordsUnit))
            {
                this.Coords =
                Evnolio.SDK.Units.Convert(
                    coordsUnit, revitDocUnit, this.Coords);
            }
        }
    }
}
