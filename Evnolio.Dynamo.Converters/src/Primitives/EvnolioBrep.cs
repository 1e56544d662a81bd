/*
 * Converts trimmed surfaces, solids and other topology to and from a base64-encoded SAT payload,
 * going through a temporary file in both directions because the geometry library imports and
 * exports SAT by file path. SetEvnolioObject exports the topology scaled by
 * Utils.GetUnitsScaleToMM and stores the file bytes in Content. GetEvnolioObject first turns
 * non-SAT content into SAT through the project passed as context. It then imports the file, undoes
 * the scale and merges multiple imported pieces into one topology.
 */
using System;
using System.Linq;
using System.IO;

using Autodesk.DesignScript.Geometry;

namespace Evnolio.Dynamo.Converters.Primitives
{
    public class EvnolioBrep : Serialization.IConverter<Topology>
    {
        private static readonly Evnolio.Logger.ILogger Logger = Evnolio.Logger.LogHelper.GetLogger("Evnolio.Dynamo");

        private const string primitive = "brep";
        private const string supportedFormat = "sat";

        [Evnolio.Serialization.JsonProperty("primitive", false)]
        public string Primitive => primitive;

        [Evnolio.Serialization.JsonProperty("id", true)]
        public string Id { get; set; }

        private string format = supportedFormat;

        [Evnolio.Serialization.JsonProperty("format", false)]
        public string Format
        {
            get { return format; }
            set
            {
                if (value != format)
                {
                    format = value;
                }
            }
        }

        [Evnolio.Serialization.JsonProperty("content", false)]
        public string Content { get; private set; }

        /// <summary>
        /// A live surface qualifies only when it is trimmed, so untrimmed surfaces fall to other
        /// converters. The type checks compare exact types, and a payload matches when its
        /// "primitive" value is "brep".
        /// </summary>
        public static Boolean CanConvert(object data, Type objectType)
        {
            if (data is Surface surface)
            {
                return Utils.IsTrimmed(surface);
            }

            if (objectType == typeof(Cone) ||
                objectType == typeof(Cylinder) ||
                objectType == typeof(Solid) ||
                objectType == typeof(Topology))
            {
                return true;
            }

            if (Utils.HasValue(data, "primitive", primitive) && objectType.IsAssignableFrom(typeof(Topology)))
                return true;

            return false;
        }

        public Topology GetEvnolioObject(object context = null)
        {
            // Content in another format can only be read when an SDK project is passed as context.
            // Without one the method returns null, and a failed conversion is logged and also
            // returns null.
            if (this.Format != supportedFormat)
            {
                if (!(context is SDK.Types.Project project))
                    return null;

                try
                {
                    this.Content = project.ConvertBrep(this.Content, this.Format, supportedFormat);
                    // The content is SAT now, so a second call does not convert it again.
                    this.Format = supportedFormat;
                }
                catch (Exception e)
                {
                    Logger.Error("Failed to convert brep from {0} to {1} format. Details: {2}", this.Format, supportedFormat, e.Message);
                    return null;
                }
            }

            // The random file name gets the .sat extension, and the finally block below deletes
            // the file even when the import throws.
            var filePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            filePath = Path.ChangeExtension(filePath, supportedFormat);

            byte[] satBytes = Convert.FromBase64String(this.Content);
            File.WriteAllBytes(filePath, satBytes);

            Geometry[] result;
            try
            {
                result = Geometry.ImportFromSAT(filePath);
            }
            finally
            {
                File.Delete(filePath);
            }

            // Divides out the export scale. If GetUnitsScaleToMM returns 1000, the factor is 1 and
            // scaling is skipped; if it returns 1, each imported piece is scaled by 1000. The
            // 0.0001 tolerance skips factors that are almost exactly 1.
            double scale = 1000.0 / Utils.GetUnitsScaleToMM();

            if (Math.Abs(scale - 1) > 0.0001)
            {
                for (int i = 0; i < result.Length; i++)
                    result[i] = result[i].Scale(scale);
            }

            // An import with no topology yields null rather than failing in First below.
            if (!result.OfType<Topology>().Any())
                return null;

            // A single piece is returned as the first topology. Several surfaces are joined into a
            // polysurface and several solids are unioned, and because the solid check runs last,
            // it wins when both occur.
            Topology topology = result.OfType<Topology>().First();
            if (result.OfType<Surface>().Count() > 1)
                topology = PolySurface.ByJoinedSurfaces(result.OfType<Surface>());

            if (result.OfType<Solid>().Count() > 1)
                topology = Solid.ByUnion(result.OfType<Solid>());

            if (!string.IsNullOrEmpty(this.Id))
                topology.Tags.AddTag("evnolioId", this.Id);

            return topology;
        }

        public void SetEvnolioObject(Topology topology, object context = null)
        {
            double scaleFactor = Utils.GetUnitsScaleToMM();

            var filePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            filePath = Path.ChangeExtension(filePath, supportedFormat);

            // The export applies the same factor that GetEvnolioObject divides out when reading
            // the content back.
            Geometry.ExportToSAT(new[] {topology}, filePath, scaleFactor);

            byte[] satBytes = File.ReadAllBytes(filePath);
            this.Content = Convert.ToBase64String(satBytes);
            File.Delete(filePath);
        }
    }
}
