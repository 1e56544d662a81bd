// Stand-in of the Evnolio SDK's logging libraries (Evnolio.Logger, Evnolio.SDK.Logger): every message is written through System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using System.Globalization;

namespace Evnolio.Logger
{
    public interface ILogger
    {
        void Trace(string format, params object[] args);
        void Trace(Exception e);
        void Debug(string format, params object[] args);
        void Warn(string format, params object[] args);
        void Info(string format, params object[] args);
        void Error(string format, params object[] args);
        void Error(Exception e);
        void Warn(Exception e);
        void Error(string message, Exception e);
    }

    public static class LogHelper
    {
        public static ILogger GetLogger(string name)
        {
            return new TraceLogger(name);
        }

        /// <summary>
        /// Writes one line through Trace for either logging family; a format its arguments do not fit is written as it is.
        /// </summary>
        internal static void Write(string level, string name, string format, object[] args)
        {
            string text;
            try
            {
                text = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                text = format;
            }
            System.Diagnostics.Trace.WriteLine(string.Format("{0} [{1}] {2}", level, name, text));
        }

        private class TraceLogger : ILogger
        {
            private readonly string name;

            public TraceLogger(string name)
            {
                this.name = name;
            }

            public void Trace(string format, params object[] args) { Write("TRACE", format, args); }
            public void Trace(Exception e) { Write("TRACE", "{0}", new object[] { e }); }
            public void Debug(string format, params object[] args) { Write("DEBUG", format, args); }
            public void Warn(string format, params object[] args) { Write("WARN", format, args); }
            public void Info(string format, params object[] args) { Write("INFO", format, args); }
            public void Error(string format, params object[] args) { Write("ERROR", format, args); }
            public void Error(Exception e) { Write("ERROR", "{0}", new object[] { e }); }
            public void Warn(Exception e) { Write("WARN", "{0}", new object[] { e }); }
            public void Error(string message, Exception e) { Write("ERROR", "{0} {1}", new object[] { message, e }); }

            private void Write(string level, string format, object[] args)
            {
                LogHelper.Write(level, name, format, args);
            }
        }
    }
}

namespace Evnolio.SDK.Logger
{
    public interface IEvnolioLogger
    {
        void Debug(string format, params object[] args);
        void Warn(string format, params object[] args);
        void Warn(Exception e);
        void Error(Exception e);
    }

    public static class LogHelper
    {
        public static IEvnolioLogger GetLogger(string name)
        {
            return new EvnolioLogger(name);
        }
    }

    /// <summary>The SDK libraries' logger (the other logging family of the SDK), also written through Trace.</summary>
    public class EvnolioLogger : IEvnolioLogger
    {
        private readonly string name;

        public EvnolioLogger(string name)
        {
            this.name = name;
        }

        public void Debug(string format, params object[] args) { Write("DEBUG", format, args); }
        public void Warn(string format, params object[] args) { Write("WARN", format, args); }
        public void Warn(Exception e) { Write("WARN", "{0}", e); }
        public void Error(Exception e) { Write("ERROR", "{0}", e); }

        private void Write(string level, string format, params object[] args)
        {
            Evnolio.Logger.LogHelper.Write(level, name, format, args);
        }
    }
}
