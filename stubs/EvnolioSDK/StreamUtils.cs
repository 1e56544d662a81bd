// Stand-in of the Evnolio SDK's stream helpers (Evnolio.SDK.StreamUtils): values travel as UTF-8 text.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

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

        /// <summary>Reads length bytes (0: unknown) as text, reporting the share read so far, scaled to maxProgress.</summary>
        public static string GetStringFromStreamWithProgress(Stream stream, long length, ProgressReporter progress, int maxProgress)
        {
            return new MemoryStream(Read(stream, length, progress, maxProgress)).GetStringFromStream();
        }

        public static Task<string> GetStringFromStreamAsyncWithProgress(Stream stream, long length, ProgressReporter progress, int maxProgress)
        {
            return Task.Run(() => GetStringFromStreamWithProgress(stream, length, progress, maxProgress));
        }

        internal static byte[] Read(Stream stream, long length, ProgressReporter progress, int maxProgress)
        {
            var buffer = new byte[16384];
            using (var result = new MemoryStream())
            {
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    result.Write(buffer, 0, count);
                    if (progress != null && length > 0)
                        progress.Report((int)(Math.Min(result.Length, length) * maxProgress / length));
                }
                if (progress != null)
                    progress.Report(maxProgress);
                return result.ToArray();
            }
        }
    }

    /// <summary>The progress of a transfer, from 0 to MaxProgress, raised through ProgressChanged.</summary>
    public class ProgressReporter : Progress<int>
    {
        public ProgressReporter(int maxProgress)
        {
            MaxProgress = maxProgress;
        }

        public int MaxProgress { get; private set; }

        public void Report(int value)
        {
            OnReport(value);
        }
    }
}
