using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using BRARETEC.Exceptions;

namespace BRARETEC.Logging
{
	/// <summary>
	/// Writes log lines to a timestamped file and starts a new file after 5000 lines. It also
	/// writes entries from attached sources and re-raises every entry through Log.
	/// </summary>
	public class LogFile: IDisposable, ILogSource, ILogSink
	{
		int _countlines = 0;
		List<ILogSource> _loggedobjects;
		ISynchronizeInvoke _sync;
		StreamWriter _writer;

		/// <summary>
		/// Raised when an log occured. This eventhandler is thread save (can be invoked from different threads)
		/// </summary>
		public event LogDelegate Log;

		public event NewLogFileDelegate NewLogFileCreated;

		private void SignalNewLogFileCreated()
		{
			if (NewLogFileCreated != null)
			{
				if (_sync != null && _sync.InvokeRequired)
					_sync.BeginInvoke(NewLogFileCreated, new object[] { this.FullFileName });
				else
					NewLogFileCreated(this.FullFileName);
			}
		}

		/// <summary>
		/// Initializes a Logfile object. At <paramref name="path"/> a file with name: filename+date+time+.log
		///  will be created
		/// </summary>
		/// <param name="path">Path where logfile will be created</param>
		public LogFile(ISynchronizeInvoke sync, string path, string filename, LogLevel minimalWriteLogLevel):this(sync, path, filename)
		{
			this.MinimalWriteLogLevel = minimalWriteLogLevel;
		}

		/// <summary>
		/// Initializes a Logfile object. At <paramref name="path"/> a file with name: filename+date+time+.log
		///  will be created
		/// </summary>
		/// <param name="path">Path where logfile will be created</param>
		public LogFile(ISynchronizeInvoke sync, string path, string filename)
		{
			// Default threshold: only levels ordered at or below Error are written.
			this.MinimalWriteLogLevel = LogLevel.Error;
			this.FileBaseName = filename;
			this.FilePath = path;
			_sync = sync;

			// The directory is created before Open so the writer can be opened.
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			// Open raises NewLogFileCreated while _loggedobjects is still null, so its handlers
			// must not add or remove sources.
			this.Open();
			_loggedobjects = new List<ILogSource>();
		}


		public void AddLogSource(ILogSource source)
		{
			// Adding the same source twice subscribes it twice and lists it twice.
			source.Log += new LogDelegate(source_Log);
			_loggedobjects.Add(source);
		}

		/// <summary>
		/// Closes the file
		/// </summary>
		public void Close()
		{
			_writer?.Close();
		}

		/// <summary>
		/// Closes the underlying file.
		/// </summary>
		public void Dispose()
		{
			// Iterates over a copy because RemoveLogSource changes the list.
			foreach (ILogSource source in _loggedobjects.ToArray())
				this.RemoveLogSource(source);
			this.Close();
			_writer = null;
		}

		public void DoLog(ExceptionWrapper ex)
		{
			this.Write(ex);
		}

		public void DoLog(LogLevel level, string message)
		{
			DateTime timestamp = DateTime.Now;
			this.Write(timestamp, level, message);
		}

		public void DoLog(DateTime timestamp, LogLevel level, string message)
		{
			this.Write(timestamp, level, message);
		}

		public void DoLog(LogLevel level, string message, bool write)
		{
			DateTime timestamp = DateTime.Now;
			this.Write(timestamp, level, message, write);
		}

		/// <summary>
		/// Opens the logfile. The file will have the name of the logfile with un underscore, date, time and the end of the filename
		/// </summary>
		public void Open()
		{
			// Names resolve only to the second. Reopening within the same second appends to the
			// same file, because the writer is opened in append mode.
			this.FullFileName = this.FileBaseName + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".log";
			try
			{
				_writer = new StreamWriter(Path.Combine(this.FilePath, this.FullFileName), true);
				// The separator marks each opening, also when appending to an existing file.
				this._writer.WriteLine("------------------------------------------------------------------------------------------------------------------------------------");
				this.SignalNewLogFileCreated();
			}
			catch(Exception exc)
			{
				// With _writer null, Write drops every line. If this instance is the
				// ExceptionHandler sink, this report is dropped as well.
				_writer = null;
				ExceptionHandler.HandleException(exc, "Error while opening Logfile", this);
			}
			
			
		}

		public void RemoveLogSource(ILogSource source)
		{
			// Unknown sources are ignored, so a repeated removal does nothing.
			if (_loggedobjects.Contains(source))
			{
				this._loggedobjects.Remove(source);
				source.Log -= source_Log;
			}
		}

		/// <summary>
		/// Signals the waiting delegates.
		/// </summary>
		private void SignalLogOccured(DateTime timestamp, LogLevel level, string message)
		{
			if (Log != null)
			{
				if (_sync != null && _sync.InvokeRequired)
				{
					_sync.BeginInvoke(Log, new object[] { timestamp, level, message });
				}
				else
				{
					Log(timestamp, level, message);
				}
			}
		}

		private void source_Log(DateTime timestamp, LogLevel level, string message)
		{
			this.Write(timestamp, level, message);
		}

		public override string ToString()
		{
			return Path.Combine(FilePath, FileBaseName);
		}

		public string FileBaseName { get; set; }
		public string FilePath { get; set; }
		public string FullFileName { get; set; }
		public LogLevel MinimalWriteLogLevel { get; set; }

		/// <summary>
		/// Writes the exception information followed by a newline to file
		/// </summary>
		private void Write(ExceptionWrapper ex)
		{
			// Format: time, " Error: ", info, the messages chained with " -> ", then the stack
			// trace after a line break, and the owner last.
			string log = ex.TimeStamp.ToString("HH:mm:ss.ffff") + " Error: " + ex.Info;
			if (ex.BaseException != null)
			{
				log += " :: " + ex.BaseException.Message;
				Exception e = ex.BaseException;
				while (e.InnerException != null)
				{
					log += " -> " + e.InnerException.Message;
					e = e.InnerException;
				}
				log += "\n StackTrace: " + ex.BaseException.StackTrace;
			}
			if (ex.Owner != null)
				log += " :: Owner - " + ex.Owner?.ToString();
			this.Write(log);
		}

		/// <summary>
		/// Writes a string followed by a newline to file
		/// </summary>
		private void Write(string s)
		{
			if (this._writer != null)
			{
				this._writer.WriteLine(s);
				// Flushing after each line keeps the file complete up to the last entry.
				_writer.Flush();
				_countlines++;
				// Rollover counts only lines written through this method; the separator is not
				// counted. Example: after the 5000th entry, a new file is opened and the count
				// restarts at 0.
				if (_countlines >= 5000)
				{
					Close();
					Open();
					_countlines = 0;
				}
			}
		}

		private void Write(DateTime timestamp, LogLevel level, string message)
		{
			this.Write(timestamp, level, message, true);
		}

		private void Write(DateTime timestamp, LogLevel level, string message, bool write)
		{
			// A Debug threshold writes every level. Otherwise Debug is never written, and other
			// levels are written when level <= threshold. Passing write as false only suppresses
			// the file line.
			if (write && (this.MinimalWriteLogLevel == LogLevel.Debug || (level != LogLevel.Debug && level <= this.MinimalWriteLogLevel)))
			{
				this.Write(timestamp.ToString("HH:mm:ss.ffff") + " " + level.ToString() + ": " + message);
			}
			// Log is raised regardless of the threshold and of write.
			this.SignalLogOccured(timestamp, level, message);
		}
	}

}
