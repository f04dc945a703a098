/*
 * Catches exceptions from the AppDomain's unhandled-exception event, the WPF dispatcher's
 * unhandled-exception event and direct HandleException calls. It wraps each one in an
 * ExceptionWrapper, raises Exceptions with it and sends it to the attached ILogSink. All state is
 * static and shared across the process. Nothing is reported until Attach has run, and Detach stops
 * reporting.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using BRARETEC.Logging;

namespace BRARETEC.Exceptions
{

	public static class ExceptionHandler
	{
		private static bool _isattached;
		private static ILogSink _log;
		private static ISynchronizeInvoke _sync;

		public static event Action<ExceptionWrapper> Exceptions;

		public static void Attach(ILogSink log)
		{
			// Detaching first stops a repeated Attach from subscribing the handlers twice, which
			// would report each exception twice.
			if (_isattached)
				ExceptionHandler.Detach();

			_isattached = true;
			_log = log;

			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			if (Application.Current != null)
			{
				Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
			}
		}

		public static void Attach(ILogSink log, ISynchronizeInvoke sync)
		{
			// _sync is set before Attach, and Detach does not clear it, so a later Attach(log)
			// still uses this sync object.
			_sync = sync;
			ExceptionHandler.Attach(log);
		}

		private static void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// Marking the exception handled stops WPF's default processing of unhandled
			// exceptions, so the application keeps running.
			e.Handled = true;
			ExceptionHandler.HandleException(e.Exception, "Unhandeled Exception", sender);
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			ExceptionHandler.HandleException((Exception)e.ExceptionObject, "Unhandeled Exception", sender);
		}

		public static void Detach()
		{
			_isattached = false;
			AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
			if (Application.Current != null)
				Application.Current.DispatcherUnhandledException -= Current_DispatcherUnhandledException;
		}

		public static void HandleException(Exception ex, string info)
		{
			ExceptionHandler.HandleException(ex, info, null);
		}

		public static void HandleException(Exception ex, string info, object owner)
		{
			// if not attached nothing happens..
			if (_isattached)
			{
				ExceptionWrapper ew = new ExceptionWrapper(ex, info, owner);
				if (Exceptions != null)
				{
					// BeginInvoke runs subscribers later on the sync target's thread, while the
					// log write below still happens at once on the calling thread.
					if (_sync != null && _sync.InvokeRequired)
						_sync.BeginInvoke(Exceptions, new object[] { ew });
					else
						Exceptions(ew);
				}
				if (_log != null)
				{
					_log.DoLog(ew);
				}
			}
		}
	}
}
