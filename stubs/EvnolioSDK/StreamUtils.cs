// Stand-in of the Evnolio SDK's stream helpers (Evnolio.SDK.StreamUtils): values travel as UTF-8 text.
using System.IO;
using System.Text;

namespace Evnolio.SDK
{
    public static class StreamUtils
    {
        public static Stream GenerateStreamFromString(string value)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        /// <summary>Reads the rest of the stream as text; the stream stays open.</summary>
        public static string GetStringFromStream(this Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
                return reader.ReadToEnd();
        }
    }
}
