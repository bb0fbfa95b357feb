using System;
using System.Diagnostics;
using Renlerio.Common.Configuration.Settings;

namespace Renlerio.Common.Utility
{
	/// <summary>
	/// Writes the log through <see cref="Trace"/>. Debug and diagnostic entries are written only up
	/// to <see cref="ExpSettings.Diagnostics"/>' level.
	/// </summary>
	public static class Log
	{
		public static void Write(string text)
		{
			Write(text, LogVerbosity.Normal);
		}

		public static void Write(string text, LogVerbosity verbosity)
		{
			if (verbosity == LogVerbosity.Debug && ExpSettings.Diagnostics.Level <= 0)
				return;

			Trace.WriteLine(text);
		}

		public static void WriteError(string message, string text = null)
		{
			Trace.TraceError(string.IsNullOrEmpty(text) ? message : message + "\r\n" + text);
		}

		public static void WriteException(Exception exception, string text = null)
		{
			Trace.TraceError(string.IsNullOrEmpty(text) ? exception.ToString() : text + "\r\n" + exception);
		}

		public static void WriteDiagIf(int level, string text)
		{
			if (level <= ExpSettings.Diagnostics.Level)
				Trace.WriteLine(text);
		}
	}
}
