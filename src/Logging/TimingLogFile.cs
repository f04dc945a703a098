using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using BRARETEC.Exceptions;

namespace BRARETEC.Logging
{
	/// <summary>
	/// Like LogFile but without a level filter. Every message passes through
	/// SpecialChars.ToReadable, is written, and is reported as Information.
	/// </summary>
	public class TimingLogFile: IDisposable, ILogSource
	{
		int _countlines = 0;
		List<ILogSource> _loggedobjects;
		ISynchronizeInvoke _sync;
		StreamWriter _writer;
		public bool DoSplitFiles;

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

		public TimingLogFile(ISynchronizeInvoke sync, string path, string filename, bool doSplitFiles) : this(sync, path, filename)
		{
			this.DoSplitFiles = doSplitFiles;
		}

		/// <summary>
		/// Initializes a Logfile object. At <paramref name="path"/> a file with name: filename+date+time+.log
		///  will be created
		/// </summary>
		/// <param name="path">Path where logfile will be created</param>
		public TimingLogFile(ISynchronizeInvoke sync, string path, string filename)
		{
			this.FileBaseName = filename;
			this.FilePath = path;
			_sync = sync;

			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			// Open runs before DoSplitFiles is set. The four-argument constructor overrides the
			// value only after this constructor finishes.
			this.Open();
			_loggedobjects = new List<ILogSource>();
			// Splitting is on by default.
			this.DoSplitFiles = true;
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
			// Unlike LogFile, Dispose detaches no sources.
			this.Close();
			_writer = null;
		}

		public void DoLog(string message)
		{
			DateTime timestamp = DateTime.Now;
			this.DoLog(timestamp, message);
		}

		public void DoLog(DateTime dt, string message)
		{
			string s = SpecialChars.ToReadable(message);
			this.Write(dt, s);
		}

		/// <summary>
		/// Opens the logfile. The file will have the name of the logfile with un underscore, date, time and the end of the filename
		/// </summary>
		public void Open()
		{
			// Names resolve only to the second. A reopen in the same second appends to the same
			// file.
			this.FullFileName = this.FileBaseName + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".log";
			try
			{
				// No separator line is written here, unlike LogFile.
				_writer = new StreamWriter(Path.Combine(this.FilePath, this.FullFileName), true);
				this.SignalNewLogFileCreated();
			}
			catch(Exception exc)
			{
				_writer = null;
				ExceptionHandler.HandleException(exc, "Error while opening Logfile", this);
			}
			
			
		}

		/// <summary>
		/// Signals the waiting delegates.
		/// </summary>
		private void SignalLogOccured(DateTime timestamp, string message)
		{
			if (Log != null)
			{
				if (_sync != null && _sync.InvokeRequired)
				{
					// Every entry is reported as Information, because this file has no levels.
					_sync.BeginInvoke(Log, new object[] { timestamp, LogLevel.Information, message });
				}
				else
				{
					Log(timestamp, LogLevel.Information, message);
				}
			}
		}

		public override string ToString()
		{
			return Path.Combine(FilePath, FileBaseName);
		}

		public string FileBaseName { get; set; }
		public string FilePath { get; set; }
		public string FullFileName { get; set; }

		/// <summary>
		/// Writes a string followed by a newline to file
		/// </summary>
		private void Write(string s)
		{
			if (_writer == null)
				return;
			this._writer.WriteLine(s);
			this._writer.Flush();
			_countlines++;
			// With DoSplitFiles false, the file is never rolled over.
			if (DoSplitFiles && _countlines >= 5000)
			{
				Close();
				Open();
				_countlines = 0;
			}
		}

		private void Write(DateTime timestamp, string message)
		{
			// The middle dots mark where the message starts and ends, so blanks at either end stay
			// visible. Example: "12:00:01.0005·ok ·".
			this.Write(timestamp.ToString("HH:mm:ss.ffff") + "·" + message + "·");
			this.SignalLogOccured(timestamp, message);
		}
	}

}
