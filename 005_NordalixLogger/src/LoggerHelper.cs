using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Nordalix.Logger.Extensions;

namespace Nordalix.Logger
{
	/// <summary>
	/// Various extra methods for Logger Scenarios.
	/// </summary>
	[ComVisible(false)]
	public static class LoggerHelper
	{
		/// <summary>
		/// Hooks the domain's <see cref="AppDomain.UnhandledException">UnhandledException</see> event to this plugin's log.
		/// </summary>
		/// <remarks>
		/// <para>This is being provided if your plugin is being hosted by external components and you need to catch/release exceptions.</para>
		/// <para>This calls will only work a single time and will no do anything after that.</para>
		/// </remarks>
		public static void HookDomainUnhandledExceptionLogging()
		{
			if (Interlocked.CompareExchange(ref _sDomainHandlingHooked, 1, 0) != 0)
				return;

			AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
				{
					var info = args.ExceptionObject as Exception;
					LoggerFactory logger = new LoggerFactoryClass();

					if (info == null)
						logger.DefaultErrorLogger.LogError("Unhandled exception in domain {0}: {1}", AppDomain.CurrentDomain.Id, args.ExceptionObject);
					else
						logger.DefaultErrorLogger.LogException(info, "Unhandled Exception");
				};
		}

		/// <summary>
		/// Sets up an event handler for an <see cref="EventLog"/> to also write to log.
		/// </summary>
		/// <param name="eventLog">The event log to add logging to.</param>
		/// <param name="logger">The logger to use to log the event.</param>
		public static void HookEventLogToLogger(EventLog eventLog, ILogger logger)
		{
			if (eventLog == null)
				throw new ArgumentNullException("eventLog");

			if (logger == null)
				throw new ArgumentNullException("logger");

			eventLog.EntryWritten += (sender, args) =>
				{
					var msg = string.Format("EventLog Echo: {0}\r\n{1}", args.Entry.Message, args.Entry);

					if (args.Entry.EntryType == EventLogEntryType.Error)
						logger.LogError(msg);
					else if (args.Entry.EntryType == EventLogEntryType.Warning)
						logger.LogWarning(msg);
					else
						logger.Log(msg);
				};
		}

		/// <summary>
		/// This field is a marker to specify if this assembly has hooked into the <see cref="AppDomain"/> errors.
		/// </summary>
		private static int _sDomainHandlingHooked;
	}
}
