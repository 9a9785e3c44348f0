/*
 * Static entry point that hands out ILog instances by forwarding each GetLogger overload to one
 * shared ILogManager registered through SetPlatformSpecificLogManager. Until a manager is
 * registered, or after null is passed, each call returns a new DebugLogger instead. Register
 * before fetching loggers if platform loggers are wanted.
 */
using System;
using System.Reflection;

namespace velveVex
{
	/// <summary>
	/// This class is modeled after log4net's LogManager class
	/// </summary>
	public static class LogManager
	{
		/// <summary>
		/// Shared by all six overloads; null selects the DebugLogger fallback.
		/// </summary>
		private static ILogManager _PlatformSpecificLogManager;

		/// <summary>
		/// Replaces any earlier manager. Loggers already handed out keep the instance they got,
		/// since nothing is cached here.
		/// </summary>
		public static void SetPlatformSpecificLogManager(ILogManager pLogManager)
		{
			_PlatformSpecificLogManager = pLogManager;
		}

		public static ILog GetLogger(string name)
		{
			if (_PlatformSpecificLogManager != null)
			{
				return _PlatformSpecificLogManager.GetLogger(name);
			}
			else
			{ 
				// A new DebugLogger is built per call, so two fallback requests never share an
				// instance.
				return new  DebugLogger();
			}
		}

		public static ILog GetLogger(System.Type pType)
		{
			if (_PlatformSpecificLogManager != null)
			{
				return _PlatformSpecificLogManager.GetLogger(pType);
			}
			else
			{
				return new DebugLogger();
			}
		}

		public static ILog GetLogger(string pRepositoryName, string pLoggerName)
		{
			if (_PlatformSpecificLogManager != null)
			{
				return _PlatformSpecificLogManager.GetLogger(pRepositoryName, pLoggerName);
			}
			else
			{
				return new DebugLogger();
			}
		
		}

		public static ILog GetLogger(string pRepositoryName, Type pLoggerType)
		{
			if (_PlatformSpecificLogManager != null)
			{
				return _PlatformSpecificLogManager.GetLogger(pRepositoryName, pLoggerType);
			}
			else
			{
				return new DebugLogger();
			}
		}

		public static ILog GetLogger(Assembly pRepositoryAssembly, string pLoggerName)
		{
			if (_PlatformSpecificLogManager != null)
			{
				return _PlatformSpecificLogManager.GetLogger(pRepositoryAssembly, pLoggerName);
			}
			else
			{
				return new DebugLogger();
			}
		}

		public static ILog GetLogger(Assembly pRepositoryAssembly, Type pLoggerType)
		{
			if (_PlatformSpecificLogManager != null)
			{
				return _PlatformSpecificLogManager.GetLogger(pRepositoryAssembly, pLoggerType);
			}
			else
			{
				return new DebugLogger();
			}
		}
	}
}
