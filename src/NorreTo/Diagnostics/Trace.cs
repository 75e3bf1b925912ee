using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace NorreTo.Diagnostics
{
    /// <summary>
    /// Writes trace messages to the debug output and keeps the most recent ones in memory, so that
    /// they can be sent with a support e-mail. An id is a 32-bit code that names where the message came from.
    /// </summary>
    public static class Trace
    {
        private const int MaxLogLines = 500;

        private static readonly object _sync = new object();
        private static readonly Queue<string> _log = new Queue<string>();

        /// <summary>Raised for each message written, after it is kept in the log.</summary>
        public static event Action<string> MessageWritten;

        public static void Write() => WriteLine(0, null);

        public static void Write(string message) => WriteLine(0, message);

        public static void Write(string format, params object[] args) => WriteLine(0, Format(format, args));

        public static void Write(object value) => WriteLine(0, value?.ToString());

        public static void Write(uint id) => WriteLine(id, null);

        public static void Write(uint id, string message) => WriteLine(id, message);

        public static void Write(uint id, string format, params object[] args) => WriteLine(id, Format(format, args));

        public static void Write(uint id, object value) => WriteLine(id, value?.ToString());

        public static void WriteException(uint id, Exception exception) => WriteLine(id, exception?.ToString());

        /// <summary>Returns the kept messages, oldest first, one a line.</summary>
        public static string GetTraceLog()
        {
            lock (_sync)
            {
                return string.Join(Environment.NewLine, _log);
            }
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }

        private static void WriteLine(uint id, string message)
        {
            var line = new StringBuilder();
            line.Append(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture));
            if (id != 0)
            {
                line.Append(" [").Append(id.ToString("X8", CultureInfo.InvariantCulture)).Append(']');
            }

            if (message != null)
            {
                line.Append(' ').Append(message);
            }

            string text = line.ToString();
            lock (_sync)
            {
                _log.Enqueue(text);
                while (_log.Count > MaxLogLines)
                {
                    _log.Dequeue();
                }
            }

            System.Diagnostics.Debug.WriteLine(text);
            MessageWritten?.Invoke(text);
        }
    }
}
