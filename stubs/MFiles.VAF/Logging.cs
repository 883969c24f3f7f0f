// Stand-in for M-Files' VAF logging (MFiles.VAF.Configuration.Logging): only the members that the vault application
// calls, written from those callers. A logger writes its level, its name and the message to standard error.
using System;
using System.Collections.Generic;
using MFiles.VAF.Configuration.Logging.NLog;

namespace MFiles.VAF.Configuration.Logging
{
	public interface ILogger
	{
		void Debug(string message);

		void Info(string message);

		void Error(string message);

		void Error(Exception exception, string message);
	}

	public interface ILogSensitivityFilter
	{
	}

	public class EventHandlerEnvironmentLogSensitivityFilter : ILogSensitivityFilter
	{
	}

	public class TaskManagerEventArgsSensitivityFilter : ILogSensitivityFilter
	{
	}

	public class ObjVerExLogSensitivityFilter : ILogSensitivityFilter
	{
	}

	/// <summary>
	/// Hands out loggers; each writes through the log manager in use at the time it writes.
	/// </summary>
	public static class LogManager
	{
		private static NLogLogManager current = new NLogLogManager();

		public static ILogger GetLogger(Type type)
		{
			return new Logger(type.FullName);
		}

		/// <summary>
		/// Starts logging through <paramref name="logManager"/>.
		/// </summary>
		public static void Initialize(NLogLogManager logManager)
		{
			logManager.Start();
			current = logManager;
		}

		private class Logger : ILogger
		{
			private readonly string name;

			public Logger(string name)
			{
				this.name = name;
			}

			public void Debug(string message) => current.Write("Debug", name, message);

			public void Info(string message) => current.Write("Info", name, message);

			public void Error(string message) => current.Write("Error", name, message);

			public void Error(Exception exception, string message) => current.Write("Error", name, $"{message} ({exception.GetType().Name})");
		}
	}
}

namespace MFiles.VAF.Configuration.Logging.NLog
{
	/// <summary>
	/// The log manager; an application derives from it to add sensitivity filters and layout properties.
	/// </summary>
	public class NLogLogManager
	{
		public List<ILogSensitivityFilter> SensitivityFilters { get; private set; }

		public List<string> ScopePropertiesForLayout { get; private set; }

		public virtual List<ILogSensitivityFilter> GetDefaultSensitivityFilters()
		{
			return new List<ILogSensitivityFilter>();
		}

		public virtual List<string> GetDefaultMFilesScopePropertiesForLayout()
		{
			return new List<string>();
		}

		internal void Start()
		{
			SensitivityFilters = GetDefaultSensitivityFilters();
			ScopePropertiesForLayout = GetDefaultMFilesScopePropertiesForLayout();
		}

		internal void Write(string level, string name, string message)
		{
			Console.Error.WriteLine($"{level} {name}: {message}");
		}
	}
}
