/*
 * Declares the contract a platform-specific logger source fulfils: returning an ILog by name or
 * type, optionally within a named or assembly-scoped repository.
 */
using System;
using System.Reflection;

namespace velveVex
{
	public interface ILogManager
	{
		ILog GetLogger(string name);

		ILog GetLogger(Type Type);

		ILog GetLogger(string RepositoryName, string LoggerName);

		ILog GetLogger(string RepositoryName, Type LoggerType);

		ILog GetLogger(Assembly RepositoryAssembly, string LoggerName);

		ILog GetLogger(Assembly RepositoryAssembly, Type LoggerType);
	}
}
