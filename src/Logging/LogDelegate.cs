/*
 * Signature of one log entry: a timestamp, a severity level and the message text.
 */
using System;

namespace BRARETEC.Logging
{
    public delegate void LogDelegate(DateTime timestamp, LogLevel level, string info);
}
