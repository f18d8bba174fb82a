/*
 * Keeps every logged line in memory and echoes it to the console; GetLog returns the text gathered
 * so far, one line per WriteLine call.
 */
using System;
using System.Text;

namespace SolbeTec.Core.Utils {
    public enum eLog {
        Info,
        Error,
        Fatal
    }

    public static class Log {
        static StringBuilder m_log = new StringBuilder();

        public static void WriteLine(eLog _level, string _format, params object[] _args) {
            // For example, (Error, "first {0}", 1) gives "Error: first 1".
            string line = _level + ": " + string.Format(_format, _args);
            lock (m_log) {
                m_log.AppendLine(line);
            }
            Console.WriteLine(line);
        }

        public static string GetLog() {
            lock (m_log) {
                return m_log.ToString();
            }
        }
    }
}
