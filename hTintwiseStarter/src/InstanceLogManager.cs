/*
 * Adapts log4net to the velveVex logging contract: every GetLogger overload asks log4net's
 * LogManager for a logger and wraps it in a private Logger, whose members each forward to the
 * same-named log4net call unchanged. No state is kept between calls, so each request returns a new
 * wrapper around whatever logger log4net hands back for those arguments.
 */
using System;
using System.Reflection;

namespace log4net
{
	/// <summary>
	/// The starter's velveVex.ILogManager: hands every logger request on to log4net.
	/// </summary>
	public class InstanceLogManager : velveVex.ILogManager
	{
		private class Logger : velveVex.ILog
		{
			/// <summary>
			/// Inside namespace log4net the unqualified ILog is log4net's own interface, which is
			/// why the velveVex side is always written out in full.
			/// </summary>
			private readonly ILog _Log;
			public Logger(ILog pLog) { _Log = pLog; }

			public void Debug(object message) { _Log.Debug(message); }
			public void Debug(object message, Exception exception) { _Log.Debug(message, exception); }
			public void DebugFormat(string format, params object[] args) { _Log.DebugFormat(format, args); }
			public void Info(object message) { _Log.Info(message); }
			public void Info(object message, Exception exception) { _Log.Info(message, exception); }
			public void InfoFormat(string format, params object[] args) { _Log.InfoFormat(format, args); }
			public void Warn(object message) { _Log.Warn(message); }
			public void Warn(object message, Exception exception) { _Log.Warn(message, exception); }
			public void WarnFormat(string format, params object[] args) { _Log.WarnFormat(format, args); }
			public void Error(object message) { _Log.Error(message); }
			public void Error(object message, Exception exception) { _Log.Error(message, exception); }
			public void ErrorFormat(string format, params object[] args) { _Log.ErrorFormat(format, args); }
		}

		/// <summary>
		/// Taking the calling assembly here places a name-only logger in the repository of the code
		/// that called GetLogger rather than in this assembly's.
		/// </summary>
		public velveVex.ILog GetLogger(string name) { return new Logger(LogManager.GetLogger(Assembly.GetCallingAssembly(), name)); }
		public velveVex.ILog GetLogger(Type Type) { return new Logger(LogManager.GetLogger(Type)); }
		public velveVex.ILog GetLogger(string RepositoryName, string LoggerName) { return new Logger(LogManager.GetLogger(RepositoryName, LoggerName)); }
		public velveVex.ILog GetLogger(string RepositoryName, Type LoggerType) { return new Logger(LogManager.GetLogger(RepositoryName, LoggerType)); }
		public velveVex.ILog GetLogger(Assembly RepositoryAssembly, string LoggerName) { return new Logger(LogManager.GetLogger(RepositoryAssembly, LoggerName)); }
		public velveVex.ILog GetLogger(Assembly RepositoryAssembly, Type LoggerType) { return new Logger(LogManager.GetLogger(RepositoryAssembly, LoggerType)); }
	}
}
