/*
 * Contract for a log receiver that accepts wrapped exceptions or leveled messages, with an
 * optional timestamp, and that registers or unregisters ILogSource instances.
 */
using System;
using BRARETEC.Exceptions;

namespace BRARETEC.Logging
{
	public interface ILogSink
	{
		void DoLog(ExceptionWrapper ex);
		void DoLog(LogLevel level, string message);
		void DoLog(DateTime timestamp, LogLevel level, string message);

		void AddLogSource(ILogSource source);
		void RemoveLogSource(ILogSource source);
	}
}
