/*
 * Tests the logger extension methods against RecordingLogger, which acts both as ILogger and as an
 * ILoggerFactory that returns itself. Formatted calls reach the logger with their arguments filled
 * in, and a call on a null logger is ignored. LogException writes a single line holding the
 * exception's details and its inner exception. HookEventLogToLogger echoes each event log entry at
 * the level that matches its entry type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Nordalix.Logger;
using Nordalix.Logger.Extensions;
using Xunit;

namespace Nordalix.Tests.Logger
{
	/// <summary>Records what it is asked to log, as the host's logger would write it.</summary>
	public class RecordingLogger : ILogger, ILoggerFactory
	{
		/// <summary>
		/// Each line is prefixed with its level. Lines is locked on every add because the event log
		/// echoes are added while the test thread polls its count.
		/// </summary>
		public readonly List<string> Lines = new List<string>();
		public void Log(string msg) { lock (Lines) Lines.Add("INFO " + msg); }
		public void LogError(string msg) { lock (Lines) Lines.Add("ERROR " + msg); }
		public void LogWarning(string msg) { lock (Lines) Lines.Add("WARN " + msg); }
		public string Category { get { return "General"; } }
		public string Component { get { return "Tests"; } }
		/// <summary>
		/// Returns itself for any category, so calls made through the factory land in the same
		/// Lines.
		/// </summary>
		public ILogger CreateLogger(object category, object component) { return this; }
		public bool IsEnabled(object category) { return true; }
		public void Register() { }
		public void Unregister() { }
		public void HookErrorHandling() { }
		public bool CategoryExists(object category) { return true; }
		public void TestHook() { }
		public ILogger DefaultLogger { get { return this; } }
	}

	public class LoggerTests
	{
		[Fact]
		public void FormattedMessagesReachTheHandedInLogger()
		{
			var logger = new RecordingLogger();
			((ILogger)logger).Log("dialled {0} in {1} ms", "0046701234567", 12);
			// The class's own LogWarning and LogError take one string, so these calls with extra
			// arguments use the format overloads.
			logger.LogWarning("retry {0}", 1);
			logger.LogError("failed: {0}", "401");
			((ILoggerFactory)logger).Log("factory {0}", "default");
			((ILogger)null).LogError("ignored {0}", 1);

			// There are only four lines: the call on a null ILogger neither threw nor wrote
			// anything, and the factory call logged at INFO.
			Assert.Equal(new[] { "INFO dialled 0046701234567 in 12 ms", "WARN retry 1", "ERROR failed: 401", "INFO factory default" }, logger.Lines);
		}

		[Fact]
		public void LogExceptionWritesMessageDataAndInnerException()
		{
			var logger = new RecordingLogger();
			var inner = new InvalidOperationException("inner cause");
			var error = new ApplicationException("outer failure", inner);
			error.Data["Number"] = "0046701234567";

			// The format arguments fill the leading text, which comes before the AppDomain part.
			logger.LogException(error, "While dialling {0}. ", "Alice");

			// The whole report, inner exception included, is written as one INFO line.
			var text = Assert.Single(logger.Lines);
			Assert.StartsWith("INFO While dialling Alice. AppDomain: ", text);
			Assert.Contains("outer failure", text);
			Assert.Contains("Exception Type: System.ApplicationException", text);
			// Each Data entry is written as " * key = value".
			Assert.Contains(" * Number = 0046701234567", text);
			Assert.Contains("HRESULT: 0x80131600", text);
			Assert.Contains("Inner Exception: ", text);
			// The inner exception's message follows its heading.
			Assert.True(text.IndexOf("Inner Exception: ") < text.IndexOf("inner cause"));
			Assert.Contains("Exception Type: System.InvalidOperationException", text);
		}

		[Fact]
		public void EventLogEntriesAreEchoedByType()
		{
			var folder = Path.Combine(Path.GetTempPath(), "nordalix-eventlog-" + Guid.NewGuid().ToString("N"));
			// On Mono this variable selects a local, file-based event log, placed here in the
			// temporary folder.
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
			const string source = "NordalixTests";
			// CreateEventSource throws for a source that already exists, so the source is created
			// only when it is missing.
			if (!EventLog.SourceExists(source))
				EventLog.CreateEventSource(source, "Application");

			var logger = new RecordingLogger();
			using (var log = new EventLog("Application", ".", source))
			{
				LoggerHelper.HookEventLogToLogger(log, logger);
				log.EnableRaisingEvents = true;
				log.WriteEntry("disk full", EventLogEntryType.Error);
				log.WriteEntry("disk nearly full", EventLogEntryType.Warning);
				log.WriteEntry("disk ok", EventLogEntryType.Information);

				// The echoes arrive asynchronously. Polling up to 100 times at 100 ms waits at
				// most ten seconds for all three.
				for (var i = 0; i < 100 && logger.Lines.Count < 3; i++)
					Thread.Sleep(100);
			}

			// The entry type decides the level: Error gives ERROR, Warning gives WARN and
			// Information gives INFO.
			Assert.Equal(3, logger.Lines.Count);
			Assert.StartsWith("ERROR EventLog Echo: disk full", logger.Lines[0]);
			Assert.StartsWith("WARN EventLog Echo: disk nearly full", logger.Lines[1]);
			Assert.StartsWith("INFO EventLog Echo: disk ok", logger.Lines[2]);
			Assert.Throws<ArgumentNullException>(() => LoggerHelper.HookEventLogToLogger(null, logger));
		}
	}
}
