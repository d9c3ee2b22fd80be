using System;
using System.Text;

using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace Nordalix.Logger.Extensions
{
	/// <summary>
	/// Various extension methods for <see cref="ILogger"/> and <see cref="ILoggerFactory"/> types.
	/// </summary>
	[SuppressMessage("Microsoft.Interoperability", "CA1404:CallGetLastErrorImmediatelyAfterPInvoke")]
	[ComVisible(false)]
	public static class LoggerExtensions
	{
		/// <summary>Logs a formatted message to the logging instance given. Please use LogError and LogWarning as appropriate.</summary>
		/// <param name="logger">Extension object.</param>
		/// <param name="msg">Message to be logged.</param>
		/// <param name="args">Format arguments.</param>
		public static void Log(this ILogger logger, string msg, params object[] args)
		{
			if (logger == null)return;
			logger.Log(string.Format(msg, args));
		}

		/// <summary>Logs a formatted error-specific to the logging instance given.</summary>
		/// <param name="logger">Extension object.</param>
		/// <param name="msg">Message to be logged.</param>
		/// <param name="args">Format arguments.</param>
		public static void LogError(this ILogger logger, string msg, params object[] args)
		{
			if (logger == null)return;
			logger.LogError(string.Format(msg, args));
		}

		/// <summary>Logs a formatted warning-specific to the logging instance given.</summary>
		/// <param name="logger">Extension object.</param>
		/// <param name="msg">Message to be logged.</param>
		/// <param name="args">Format arguments.</param>
		public static void LogWarning(this ILogger logger, string msg, params object[] args)
		{
			if (logger == null)return;
			logger.LogWarning(string.Format(msg, args));
		}

		/// <summary>Logs a formatted message using this <see cref="ILoggerFactory.DefaultLogger"/>. Please use LogError and LogWarning as appropriate.</summary>
		/// <param name="factory">Factory being extended.</param>
		/// <param name="msg">Message to be logged.</param>
		/// <param name="args">Format arguments.</param>
		public static void Log(this ILoggerFactory factory, string msg, params object[] args)
		{
			if (factory == null) return;
			factory.DefaultLogger.Log(msg, args);
		}

		/// <summary>Physically logs the given exception.</summary>
		/// <param name="logger">The logger to log the exception to.</param>
		/// <param name="error">The error that was originally thrown.</param>
		/// <param name="msg">Additional message to be included in the log.</param>
		/// <param name="args">Formatting arguments.</param>
		public static void LogException(this ILogger logger, Exception error, string msg = null, params object[] args)
		{
			if (logger == null)return;

			// this is just in case
			if (error == null && msg == null) return;

			var bldr = new StringBuilder(msg == null ? null : string.Format(msg, args));
			bldr.Append("AppDomain: ").AppendLine(AppDomain.CurrentDomain.Id.ToString(NumberFormatInfo.InvariantInfo));
			bldr.Append("Managed Thread ID: ").AppendLine(Thread.CurrentThread.ManagedThreadId.ToString(NumberFormatInfo.InvariantInfo));
			bldr.AppendLine();

			logger.Log(_FormatException(error, bldr).ToString());
		}

		/// <summary>
		/// Formats a <see cref="Exception"/> to a <see cref="StringBuilder"/>.
		/// </summary>
		/// <param name="error">Exception.</param>
		/// <param name="bldr">StringBuilder.</param>
		/// <returns>The string builder given.</returns>
		private static StringBuilder _FormatException(Exception error, StringBuilder bldr)
		{
			if (error == null) return bldr;

			bldr.AppendLine(error.Message);
			bldr.Append("Exception Type: ").AppendLine(error.GetType().FullName);
			bldr.AppendLine(string.Format("HRESULT: 0x{0}", Marshal.GetHRForException(error).ToString("X")));

			bldr.AppendLine("Stacktrace: ").AppendLine(error.StackTrace);

			if (error != null && error.Data.Count > 0)
			{
				foreach (var key in error.Data.Keys)
					bldr.AppendLine(string.Format(" * {0} = {1}", key, error.Data[key]));
			}

			if (error.InnerException != null)
			{
				bldr.AppendLine().AppendLine("Inner Exception: ");
				return _FormatException(error.InnerException, bldr);
			}

			return bldr;
		}
	}
}
