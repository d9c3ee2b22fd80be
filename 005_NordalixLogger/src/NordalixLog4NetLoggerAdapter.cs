using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using log4net.Appender;
using log4net.Core;

namespace Nordalix.Logger
{
	/// <summary>
	/// A appender for log4net that directs output to Nordalix.Logger.
	/// </summary>
	[ComVisible(false)]
	public class NordalixLog4NetLoggerAdapter : AppenderSkeleton
	{
		/// <summary>
		/// The logger factory to use for managing the logger instances.
		/// </summary>
		public readonly ILoggerFactory Factory = new LoggerFactoryClass();

		/// <summary>
		/// Gets/sets the logging component to use. This is an optional field.
		/// </summary>
		public string Component
		{
			get { return _mComponent; }
			set
			{
				_mComponent = value;
				_mLoggerMap.Clear();
			}
		}
		private string _mComponent;
		private readonly ConcurrentDictionary<string, ILogger>
			 _mLoggerMap = new ConcurrentDictionary<string, ILogger>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Gets the corresponding logger.</summary>
		/// <param name="category">Category name.</param>
		/// <returns>Logger to use.</returns>
		private ILogger _GetLogger(string category)
		{
			ILogger retVal;

			// see if we have a proper logger
			if(_mLoggerMap.TryGetValue(category, out retVal))
				return retVal;

			_mLoggerMap.TryAdd(category, retVal = Factory.CategoryExists(category) ? Factory.CreateLogger(category, Component) : Factory.DefaultLogger);
			return retVal;
		}

		/// <summary>Physically writes to the appender/needs to be derived.</summary>
		/// <param name="loggingEvent">Event logging information.</param>
		protected override void Append(LoggingEvent loggingEvent)
		{
			// get the logger 
			var logger = _GetLogger(loggingEvent.LoggerName);

			var msg = loggingEvent.RenderedMessage;
			var level = loggingEvent.Level;

			if (level == Level.Error || level == Level.Fatal) logger.LogError(msg);
			else if (level == Level.Warn) logger.LogWarning(msg);
			else logger.Log(msg);
		}
	}
}
