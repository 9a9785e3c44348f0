/*
 * Wraps an ILog so each message is led by the prefix in brackets and a space; prefix "Sale" turns
 * "done" into "[Sale] done". Every call forwards to the wrapped logger at the same level, and
 * GetPrefixed is the extension shorthand that builds one.
 */
using System;

namespace velveVex
{
	/// <summary>
	/// A logger that writes through another one, each message led by a prefix (the part of the
	/// program that logs it).
	/// </summary>
	public class PrefixedLog : ILog
	{
		private readonly ILog _Log;
		private readonly string _Prefix;

		public PrefixedLog(ILog pLog, string pPrefix)
		{
			_Log = pLog;
			// Bracketed once here, so each call only concatenates.
			_Prefix = "[" + pPrefix + "] ";
		}

		public void Debug(object message) { _Log.Debug(_Prefix + message); }
		public void Debug(object message, Exception exception) { _Log.Debug(_Prefix + message, exception); }
		/// <summary>
		/// The prefix joins the format string itself, so braces in a prefix would be read as
		/// placeholders by a string.Format-based logger such as DebugLogger.
		/// </summary>
		public void DebugFormat(string format, params object[] args) { _Log.DebugFormat(_Prefix + format, args); }

		public void Info(object message) { _Log.Info(_Prefix + message); }
		public void Info(object message, Exception exception) { _Log.Info(_Prefix + message, exception); }
		public void InfoFormat(string format, params object[] args) { _Log.InfoFormat(_Prefix + format, args); }

		public void Warn(object message) { _Log.Warn(_Prefix + message); }
		public void Warn(object message, Exception exception) { _Log.Warn(_Prefix + message, exception); }
		public void WarnFormat(string format, params object[] args) { _Log.WarnFormat(_Prefix + format, args); }

		public void Error(object message) { _Log.Error(_Prefix + message); }
		public void Error(object message, Exception exception) { _Log.Error(_Prefix + message, exception); }
		public void ErrorFormat(string format, params object[] args) { _Log.ErrorFormat(_Prefix + format, args); }
	}

	public static class PrefixedLogExtensions
	{
		/// <summary>
		/// Builds a new wrapper on each call; prefixes nest in call order, so
		/// log.GetPrefixed("A").GetPrefixed("B") writes "[A] [B] message".
		/// </summary>
		public static ILog GetPrefixed(this ILog pLog, string pPrefix)
		{
			return new PrefixedLog(pLog, pPrefix);
		}
	}
}
