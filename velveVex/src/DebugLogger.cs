/*
 * Implements ILog by writing each message to the debug output as the level name, a space, the
 * message and, when given, the exception's text. The Format variants run string.Format first, so a
 * format string whose placeholders don't match args throws there.
 */
using System;

namespace velveVex
{
	/// <summary>
	/// The fallback LogManager hands out while no platform manager is registered: writes to the debug output.
	/// </summary>
	public class DebugLogger : ILog
	{
		/// <summary>
		/// Debug.WriteLine is compiled in only when DEBUG is defined, so builds of this assembly
		/// without it write nothing; the exception is appended through its ToString, which carries
		/// type, message and stack trace.
		/// </summary>
		private static void Write(string level, object message, Exception exception)
		{
			System.Diagnostics.Debug.WriteLine(level + " " + message + (exception != null ? " " + exception : ""));
		}

		public void Debug(object message) { Write("DEBUG", message, null); }
		public void Debug(object message, Exception exception) { Write("DEBUG", message, exception); }
		public void DebugFormat(string format, params object[] args) { Write("DEBUG", string.Format(format, args), null); }

		public void Info(object message) { Write("INFO", message, null); }
		public void Info(object message, Exception exception) { Write("INFO", message, exception); }
		public void InfoFormat(string format, params object[] args) { Write("INFO", string.Format(format, args), null); }

		public void Warn(object message) { Write("WARN", message, null); }
		public void Warn(object message, Exception exception) { Write("WARN", message, exception); }
		public void WarnFormat(string format, params object[] args) { Write("WARN", string.Format(format, args), null); }

		public void Error(object message) { Write("ERROR", message, null); }
		public void Error(object message, Exception exception) { Write("ERROR", message, exception); }
		public void ErrorFormat(string format, params object[] args) { Write("ERROR", string.Format(format, args), null); }
	}
}
