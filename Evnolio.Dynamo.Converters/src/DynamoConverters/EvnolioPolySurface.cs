using System.Linq;
using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using Evnolio.Dynamo.Converters.Properties;
using Evnolio.SDK.Logger;
using Evnolio.SDK.Serialization;
using Newtonsoft.Json;

namespace Evnolio.Dynamo.Converters.DynamoConverters
{
    /// <summary>
    /// Evnolio polysurface
    /// </summary>
    [EvnolioType("polysurface", new[] { typeof(PolySurface) })]
    public class EvnolioPolySurface : IEvnolioConverter
    {
        #region Properties

        /// <summary>
        /// List of surfaces
        /// </summary>
        [JsonProperty("surfaces")]
        public EvnolioSurface[] surfaces { get; set; }

        /// <summary>
        /// Primitive type
        /// </summary>
        [JsonProperty("primitive")]
        public string Primitive => "polysurface";

        /// <summary>
        /// Units dictionary is a list of units assigned to parameters
        /// this object contains.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [JsonProperty("units", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> Units { get; set; }

        /// <summary>
        /// Geometry system object
        /// </summary>
        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public object EvnolioObject
        {
            get
            {
                var surfaceList = new List<Surface>();

                // Each child surface is rebuilt through its own converter; a child that does not
                // come back as a Surface adds null to the list.
                foreach (var surf in surfaces)
                {
                    surfaceList.Add(surf.EvnolioObject as Surface);
                }

                // The rebuilt surfaces are joined in the order they were stored.
                return PolySurface.ByJoinedSurfaces(surfaceList.ToList());
            }

            set
            {
                var polySurface = value as PolySurface;
                if(polySurface != null)
                {
                    // The polysurface is split into its faces, and each face is serialised by a
                    // EvnolioSurface in the same order.
                    var evnolioSurfaces = polySurface.Surfaces();

                    var evnolioTypedSurfaces = new List<EvnolioSurface>();

                    // No units tag is written at this level; unit handling is left to each child
                    // converter.
                    foreach (var surface in evnolioSurfaces)
                    {
                        var fluxtype = new EvnolioSurface();
                        fluxtype.EvnolioObject = surface;
                        evnolioTypedSurfaces.Add(fluxtype);
                    }

                    // Faces are stored as an array so the order of the JSON "surfaces" list
                    // follows the polysurface's own face order.
                    surfaces = evnolioTypedSurfaces.ToArray();
                }
            }
        }

        /// <summary>
        /// Serialization object
        /// </summary>
        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public object SerializationObject
        {
            get => this;
            set { }
        }

        #endregion

        /// <summary>
        /// Apply new units on primitive object
        /// </summary>
        public void ApplyUnits()
        {
        }
    }
}
