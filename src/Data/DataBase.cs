/*
 * Runs ADO.NET commands and data adapters over one shared connection and exposes its state, log
 * and pending-operation count as events. Every synchronous operation goes through Run, which holds
 * _connectionLock, attaches the command or adapter to _connection and turns an exception into a
 * log entry, a HandleException call and a fallback value. Each Begin method calls its synchronous
 * twin through a delegate's BeginInvoke, counts it in through Enqueue and finishes in
 * OperationCompleted. The End method then reads the delegate back from the DbOperationInformation
 * state. All events go through Signal, which posts to _sync when needed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Threading;
using BRARETEC.Exceptions;
using BRARETEC.Logging;

namespace BRARETEC.Data {
    /// <summary>
    /// One database connection made from a provider factory and DataBaseSettings. Commands run on
    /// its connection one at a time; a failure is logged and reported to ExceptionHandler, and the
    /// operation gives a fallback value instead of throwing.
    /// </summary>
    public class DataBase : ILogSource, INotifyPropertyChanged {
        public event LogDelegate Log;
        public event DataBaseConnectionChanged ConnectionStateChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public event DataBaseCommandQueueChanged CommandQueueCountChanged;

        /// <summary>
        /// When set, events raised on another thread are posted to this object's thread with
        /// BeginInvoke, as in DataManager.
        /// </summary>
        private ISynchronizeInvoke _sync;
        /// <summary>
        /// Used only by Open, to create the connection.
        /// </summary>
        private DbProviderFactory _factory;
        /// <summary>
        /// Null until the first Open, so until then State reports Closed and operations attach a
        /// null connection and end in their fallback.
        /// </summary>
        private DbConnection _connection;
        /// <summary>
        /// Taken by Run so that only one operation uses the connection at a time. Open and Close do
        /// not take it.
        /// </summary>
        private readonly object _connectionLock = new object();
        /// <summary>
        /// Changed only through Interlocked and read without a lock by CommandQueueCount.
        /// </summary>
        private int _commandQueueCount;

        public DataBase(ISynchronizeInvoke sync, DbProviderFactory factory, DataBaseSettings settings) {
            _sync = sync;
            _factory = factory;
            Settings = settings;
        }

        public DataBaseSettings Settings { get; set; }

        public ConnectionState State => _connection == null ? ConnectionState.Closed : _connection.State;

        /// <summary>
        /// Operations begun with a Begin method that have not finished yet.
        /// </summary>
        public int CommandQueueCount => _commandQueueCount;

        /// <summary>
        /// The connection is created from the factory on the first call and reused afterwards.
        /// </summary>
        public void Open() {
            try {
                if (_connection == null) {
                    _connection = _factory.CreateConnection();
                    _connection.ConnectionString = Settings.ConnectionString;
                    // Subscribed only when the connection is created, so repeated Open calls do
                    // not add duplicate handlers.
                    _connection.StateChange += Connection_StateChange;
                }
                _connection.Open();
                SignalLog(LogLevel.Information, "Database opened: " + _connection.Database);
            } catch (Exception ex) {
                SignalLog(LogLevel.Error, "Error while opening database: " + ex.Message);
                ExceptionHandler.HandleException(ex, "Open DataBase", this);
            }
        }

        public void Close() {
            try {
                if (_connection != null) {
                    _connection.Close();
                    SignalLog(LogLevel.Information, "Database closed: " + _connection.Database);
                }
            } catch (Exception ex) {
                SignalLog(LogLevel.Error, "Error while closing database: " + ex.Message);
                ExceptionHandler.HandleException(ex, "Close DataBase", this);
            }
        }

        /// <summary>
        /// Raises both the typed event and PropertyChanged("State"), so bindings on State refresh
        /// on every change the provider reports.
        /// </summary>
        private void Connection_StateChange(object sender, StateChangeEventArgs e) {
            Signal(ConnectionStateChanged, this, e.CurrentState);
            Signal(PropertyChanged, this, new PropertyChangedEventArgs("State"));
        }

        #region Operations

        /// <summary>
        /// Gives -1 on failure.
        /// </summary>
        public int ExecuteNonQuery(DbCommand cmd) {
            return Run(() => AttachCommand(cmd).ExecuteNonQuery(), -1, "ExecuteNonQuery");
        }

        /// <summary>
        /// The reader stays open on this connection until the caller closes it. Gives null on
        /// failure.
        /// </summary>
        public DbDataReader ExecuteReader(DbCommand cmd) {
            return Run(() => AttachCommand(cmd).ExecuteReader(), null, "ExecuteReader");
        }

        /// <summary>
        /// Gives null on failure.
        /// </summary>
        public object ExecuteScalar(DbCommand cmd) {
            return Run(() => AttachCommand(cmd).ExecuteScalar(), null, "ExecuteScalar");
        }

        /// <summary>
        /// Gives -1 on failure.
        /// </summary>
        public int Fill(DbDataAdapter da, DataSet ds) {
            return Run(() => AttachAdapter(da).Fill(ds), -1, "Fill DataSet");
        }

        public int Fill(DbDataAdapter da, DataTable dt) {
            return Run(() => AttachAdapter(da).Fill(dt), -1, "Fill DataTable");
        }

        public int Update(DbDataAdapter da, DataSet ds) {
            return Run(() => AttachAdapter(da).Update(ds), -1, "Update DataSet");
        }

        public int Update(DbDataAdapter da, DataTable dt) {
            return Run(() => AttachAdapter(da).Update(dt), -1, "Update DataTable");
        }

        /// <summary>
        /// Points the command at this database's connection.
        /// </summary>
        private DbCommand AttachCommand(DbCommand cmd) {
            // Changes the caller's command, which stays attached to this connection after the
            // call.
            cmd.Connection = _connection;
            return cmd;
        }

        /// <summary>
        /// Points the adapter's commands at this database's connection.
        /// </summary>
        private DbDataAdapter AttachAdapter(DbDataAdapter da) {
            // Null commands are skipped because an adapter used only for Fill may have just a
            // SelectCommand.
            foreach (DbCommand cmd in new[] { da.SelectCommand, da.InsertCommand, da.UpdateCommand, da.DeleteCommand }) {
                if (cmd != null) {
                    AttachCommand(cmd);
                }
            }
            return da;
        }

        /// <summary>
        /// The lock is released before the catch runs, so logging and HandleException happen
        /// outside it. Example: a failing ExecuteNonQuery logs "ExecuteNonQuery: " plus the
        /// exception message and returns -1.
        /// </summary>
        private T Run<T>(Func<T> operation, T fallback, string info) {
            try {
                lock (_connectionLock) {
                    return operation();
                }
            } catch (Exception ex) {
                SignalLog(LogLevel.Error, info + ": " + ex.Message);
                ExceptionHandler.HandleException(ex, info, this);
                return fallback;
            }
        }

        #endregion

        #region Async operations

        public void BeginExecuteNonQuery(DbCommand cmd, AsyncCallback callback) {
            ExecuteNonQueryDelegate del = new ExecuteNonQueryDelegate(ExecuteNonQuery);
            // The caller's callback is not passed to BeginInvoke directly. OperationCompleted runs
            // first to lower the count, and the state keeps both the callback and the delegate.
            del.BeginInvoke(cmd, OperationCompleted, Enqueue(del, callback));
        }

        public int EndExecuteNonQuery(IAsyncResult result) {
            // The result must come from BeginExecuteNonQuery, otherwise the cast of Del fails.
            return ((ExecuteNonQueryDelegate)((DbOperationInformation)result.AsyncState).Del).EndInvoke(result);
        }

        public void BeginExecuteReader(DbCommand cmd, AsyncCallback callback) {
            ExecuteReaderDelegate del = new ExecuteReaderDelegate(ExecuteReader);
            del.BeginInvoke(cmd, OperationCompleted, Enqueue(del, callback));
        }

        public DbDataReader EndExecuteReader(IAsyncResult result) {
            return ((ExecuteReaderDelegate)((DbOperationInformation)result.AsyncState).Del).EndInvoke(result);
        }

        public void BeginExecuteScalar(DbCommand cmd, AsyncCallback callback) {
            ExecuteScalarDelegate del = new ExecuteScalarDelegate(ExecuteScalar);
            del.BeginInvoke(cmd, OperationCompleted, Enqueue(del, callback));
        }

        public object EndExecuteScalar(IAsyncResult result) {
            return ((ExecuteScalarDelegate)((DbOperationInformation)result.AsyncState).Del).EndInvoke(result);
        }

        public void BeginFill(DbDataAdapter da, DataSet ds, AsyncCallback callback) {
            FillDataSetDelegate del = new FillDataSetDelegate(Fill);
            del.BeginInvoke(da, ds, OperationCompleted, Enqueue(del, callback));
        }

        public void BeginFill(DbDataAdapter da, DataTable dt, AsyncCallback callback) {
            FillDataTableDelegate del = new FillDataTableDelegate(Fill);
            del.BeginInvoke(da, dt, OperationCompleted, Enqueue(del, callback));
        }

        /// <summary>
        /// Ends a BeginFill of either form.
        /// </summary>
        public int EndFill(IAsyncResult result) {
            // Both Fill overloads share this End method, so the stored delegate's type picks which
            // EndInvoke to call.
            object del = ((DbOperationInformation)result.AsyncState).Del;
            if (del is FillDataSetDelegate) {
                return ((FillDataSetDelegate)del).EndInvoke(result);
            }
            return ((FillDataTableDelegate)del).EndInvoke(result);
        }

        public void BeginUpdate(DbDataAdapter da, DataSet ds, AsyncCallback callback) {
            UpdateDataSetDelegate del = new UpdateDataSetDelegate(Update);
            del.BeginInvoke(da, ds, OperationCompleted, Enqueue(del, callback));
        }

        public void BeginUpdate(DbDataAdapter da, DataTable dt, AsyncCallback callback) {
            UpdateDataTableDelegate del = new UpdateDataTableDelegate(Update);
            del.BeginInvoke(da, dt, OperationCompleted, Enqueue(del, callback));
        }

        /// <summary>
        /// Ends a BeginUpdate of either form.
        /// </summary>
        public int EndUpdate(IAsyncResult result) {
            // As in EndFill, the delegate type tells the DataSet and DataTable forms apart.
            object del = ((DbOperationInformation)result.AsyncState).Del;
            if (del is UpdateDataSetDelegate) {
                return ((UpdateDataSetDelegate)del).EndInvoke(result);
            }
            return ((UpdateDataTableDelegate)del).EndInvoke(result);
        }

        /// <summary>
        /// Counts the begun operation into the queue and keeps the caller's callback and the
        /// delegate as the async state.
        /// </summary>
        private DbOperationInformation Enqueue(object del, AsyncCallback callback) {
            // Enqueue is evaluated as an argument before BeginInvoke starts the work, so the count
            // goes up before the completion can lower it. Example: two begun operations signal 1
            // and 2, and their completions signal 1 and 0.
            SignalQueueCount(Interlocked.Increment(ref _commandQueueCount));
            return new DbOperationInformation { Callback = callback, Del = del };
        }

        /// <summary>
        /// The queue count drops before the caller's callback runs.
        /// </summary>
        private void OperationCompleted(IAsyncResult result) {
            // Runs on the thread that completed the delegate. With _sync set, listeners get the
            // count posted to their own thread.
            SignalQueueCount(Interlocked.Decrement(ref _commandQueueCount));
            ((DbOperationInformation)result.AsyncState).Callback?.Invoke(result);
        }

        #endregion

        #region Events

        /// <summary>
        /// Passes the new count with the event, since CommandQueueCount may already have changed by
        /// the time a posted handler runs.
        /// </summary>
        private void SignalQueueCount(int count) {
            Signal(CommandQueueCountChanged, this, count);
            Signal(PropertyChanged, this, new PropertyChangedEventArgs("CommandQueueCount"));
        }

        private void SignalLog(LogLevel level, string message) {
            // The arguments must match LogDelegate's parameters in order, because DynamicInvoke
            // checks them only at run time.
            Signal(Log, DateTime.Now, level, message);
        }

        /// <summary>
        /// A null handler means nobody subscribed, and nothing is raised.
        /// </summary>
        private void Signal(Delegate handler, params object[] args) {
            if (handler != null) {
                if (_sync != null && _sync.InvokeRequired) {
                    // BeginInvoke posts without waiting, so Signal returns before such a handler
                    // runs.
                    _sync.BeginInvoke(handler, args);
                    return;
                }
                // Without _sync, or when already on its thread, handlers run on the calling
                // thread, which is a worker thread for operations begun asynchronously.
                handler.DynamicInvoke(args);
            }
        }

        #endregion
    }
}
