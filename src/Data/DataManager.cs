/*
 * Keeps named DataBase instances in an observable dictionary and re-raises their log,
 * connection-state and command-queue events as its own. When a synchronizing object is given and
 * the caller is on another thread, those events are posted to that object's thread. Add subscribes
 * to a database's events and Remove unsubscribes, so entries must go through these methods to be
 * tracked. Static helpers map DBType to ADO.NET provider factories and invariant names, and build
 * connections, connection strings and DataTables. Bulk methods open or close every database, or
 * only those whose settings name a given group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Design;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using MySql.Data.MySqlClient;
using BRARETEC.Collections;
using BRARETEC.Exceptions;
using BRARETEC.Logging;

namespace BRARETEC.Data {
    [Serializable]
    public class DataManager : ObservableDictionary<string, DataBase>, ILogSource, INotifyPropertyChanged {
        public event LogDelegate Log;
        public event DataBaseConnectionChanged ConnectionStateChanged;

        public event DataBaseCommandQueueChanged CommandQueueCountChanged;

        /// <summary>
        /// Optional; when null, events are raised on whatever thread the database raised them on.
        /// </summary>
        private ISynchronizeInvoke _sync = null;

        public DataManager()
            : base() {
        }

        public DataManager(ISynchronizeInvoke sync)
            : base() {
            _sync = sync;
        }

        /// <summary>
        /// Returns null for null settings, or a provider that is not registered, instead of throwing.
        /// </summary>
        public static DbConnection CreateConnection(DataBaseSettings settings) {
            if (settings == null) {
                return null;
            }
            // The connection gets its connection string but is not opened.
            DbConnection conn = GetProviderFactory(settings.Type)?.CreateConnection();
            if (conn != null) {
                conn.ConnectionString = settings.ConnectionString;
            }
            return conn;
        }

        /// <summary>
        /// Same as the settings overload but takes the type and string directly; a null result
        /// means no factory was found.
        /// </summary>
        public static DbConnection CreateConnection(DBType type, string connectionstring) {
            DbConnection conn = GetProviderFactory(type)?.CreateConnection();
            if (conn != null) {
                conn.ConnectionString = connectionstring;
            }
            return conn;
        }

        /// <summary>
        /// Uses the manager's synchronizing object. The new database is not added to this manager,
        /// so its events are forwarded only after Add.
        /// </summary>
        public DataBase CreateDataBase(DataBaseSettings settings, bool open) {
            DbProviderFactory factory = GetProviderFactory(settings.Type);
            DataBase db = new DataBase(_sync, factory, settings);
            if (open) {
                db.Open();
            }
            return db;
        }

        /// <summary>
        /// Lets the caller supply the synchronizing object without having a manager.
        /// </summary>
        public static DataBase CreateDataBase(ISynchronizeInvoke sync, DataBaseSettings settings, bool open) {
            DbProviderFactory factory = GetProviderFactory(settings.Type);
            DataBase db = new DataBase(sync, factory, settings);
            if (open) {
                db.Open();
            }
            return db;
        }

        /// <summary>
        /// Only arguments that are not "" become keys. The builder mixes OLE DB style keys
        /// (Provider, Data Source) with server style keys (Server, Port), so pass only those the
        /// target provider accepts.
        /// </summary>
        public static string CreateConnectionString(string server, string database, string port, string provider, string datasource, string initialcatalog, string user, string password) {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            if (provider != "") {
                builder["Provider"] = provider;
            }
            if (datasource != "") {
                builder["Data Source"] = datasource;
            }
            if (initialcatalog != "") {
                builder["Initial Catalog"] = initialcatalog;
            }
            if (user != "") {
                builder["User Id"] = user;
            }
            if (password != "") {
                builder["Password"] = password;
            }
            if (server != "") {
                builder["Server"] = server;
            }
            if (database != "") {
                builder["DataBase"] = database;
            }
            if (port != "") {
                builder["Port"] = port;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Each object array must list its values in the same order as columns. With acceptChanges
        /// false the loaded rows keep a pending state instead of being accepted.
        /// </summary>
        public static DataTable CreateDataTable(List<DataColumn> columns, List<object[]> data) {
            DataTable table = new DataTable();
            foreach (DataColumn col in columns) {
                table.Columns.Add(col);
            }
            foreach (object[] o in data) {
                table.LoadDataRow(o, false);
            }
            return table;
        }

        /// <summary>
        /// MySQL's factory is created directly from the referenced client library; the other types
        /// go through DbProviderFactories. A lookup failure is reported to ExceptionHandler, and it
        /// and any unlisted type return null.
        /// </summary>
        public static DbProviderFactory GetProviderFactory(DBType type) {
            try {
                switch (type) {
                    case DBType.Odbc:
                        return DbProviderFactories.GetFactory("System.Data.Odbc");
                    case DBType.OleDb:
                        return DbProviderFactories.GetFactory("System.Data.OleDb");
                    case DBType.Oracle:
                        return DbProviderFactories.GetFactory("System.Data.OracleClient");
                    case DBType.MSSQL:
                        return DbProviderFactories.GetFactory("System.Data.SqlClient");
                    case DBType.MSSQLCE35:
                        return DbProviderFactories.GetFactory("System.Data.SqlServerCe.3.5");
                    case DBType.MSSQLCE40:
                        return DbProviderFactories.GetFactory("System.Data.SqlServerCe.4.0");
                    case DBType.MySQL:
                        return new MySqlClientFactory();
                }
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "Get Provider Factory");
            }
            return null;
        }

        /// <summary>
        /// Gives the same provider names as GetProviderFactory; an unlisted type returns "".
        /// </summary>
        public static string GetProviderInvariantName(DBType type) {
            try {
                switch (type) {
                    case DBType.Odbc:
                        return "System.Data.Odbc";
                    case DBType.OleDb:
                        return "System.Data.OleDb";
                    case DBType.Oracle:
                        return "System.Data.OracleClient";
                    case DBType.MSSQL:
                        return "System.Data.SqlClient";
                    case DBType.MSSQLCE35:
                        return "System.Data.SqlServerCe.3.5";
                    case DBType.MSSQLCE40:
                        return "System.Data.SqlServerCe.4.0";
                    case DBType.MySQL:
                        return "MySql.Data.MySqlClient";
                }
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "Get Provider Factory");
            }
            return "";
        }

        /// <summary>
        /// Hooks the database's four events so the manager can re-raise them.
        /// </summary>
        public void Add(string key, DataBase value) {
            base.Add(key, value);

            value.Log += new LogDelegate(db_Log);
            value.ConnectionStateChanged += new DataBaseConnectionChanged(db_ConnectionStateChanged);
            value.PropertyChanged += new PropertyChangedEventHandler(db_PropertyChanged);
            value.CommandQueueCountChanged += new DataBaseCommandQueueChanged(db_QueueCountChanged);
        }

        /// <summary>
        /// The database's timestamp is dropped; SignalLog stamps its own time.
        /// </summary>
        void db_Log(DateTime timestamp, LogLevel level, string info) {
            SignalLog(level, info);
        }

        /// <summary>
        /// BeginInvoke posts the event without waiting, so handlers may run after this method
        /// returns.
        /// </summary>
        void db_ConnectionStateChanged(DataBase db, ConnectionState state) {
            if (ConnectionStateChanged != null) {
                if (_sync != null && _sync.InvokeRequired) {
                    _sync.BeginInvoke(ConnectionStateChanged, new object[] { db, state });
                    return;
                }
                ConnectionStateChanged(db, state);
            }
        }

        void db_PropertyChanged(object sender, PropertyChangedEventArgs e) {
        }

        void db_QueueCountChanged(DataBase db, int queuecount) {
            if (CommandQueueCountChanged != null) {
                if (_sync != null && _sync.InvokeRequired) {
                    _sync.BeginInvoke(CommandQueueCountChanged, new object[] { db, queuecount });
                    return;
                }
                CommandQueueCountChanged(db, queuecount);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propertyname) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        /// <summary>
        /// Values are copied to a list first, so the dictionary can change while databases are
        /// opening or closing.
        /// </summary>
        public void CloseAll() {
            Values.ToList().ForEach(d => d.Close());
        }

        /// <summary>
        /// Opens each database in turn; Open() without arguments does the same.
        /// </summary>
        public void OpenAll() {
            Values.ToList().ForEach(d => d.Open());
        }

        public void Open() {
            Values.ToList().ForEach(delegate (DataBase d) {
                d.Open();
            });
            return;
        }

        /// <summary>
        /// Group names are compared with ordinary string equality, which is case-sensitive; no
        /// match opens nothing. OpenGroup behaves the same.
        /// </summary>
        public void Open(string gr) {
            Values.ToList().Where(d => d.Settings.Group == gr).ToList().ForEach(delegate (DataBase d) {
                d.Open();
            });
            return;
        }

        public void OpenGroup(string gr) {
            List<DataBase> query = Values.ToList().Where(d => d.Settings.Group == gr).ToList();
            foreach (DataBase db in query) {
                db.Open();
            }
        }

        public void CloseGroup(string gr) {
            List<DataBase> query = Values.ToList().Where(d => d.Settings.Group == gr).ToList();
            foreach (DataBase db in query) {
                db.Close();
            }
        }

        /// <summary>
        /// Unsubscribing works with new delegate instances because they compare equal when target
        /// and method match.
        /// </summary>
        public new void Remove(string key) {
            base[key].Log -= new LogDelegate(db_Log);
            base[key].ConnectionStateChanged -= new DataBaseConnectionChanged(db_ConnectionStateChanged);
            base[key].PropertyChanged -= new PropertyChangedEventHandler(db_PropertyChanged);
            base[key].CommandQueueCountChanged -= new DataBaseCommandQueueChanged(db_QueueCountChanged);

            base.Remove(key);
        }

        /// <summary>
        /// Marshaling follows the same rule as the connection-state event.
        /// </summary>
        private void SignalLog(LogLevel level, string message) {
            if (Log != null) {
                if (_sync != null && _sync.InvokeRequired) {
                    _sync.BeginInvoke(Log, new object[] { DateTime.Now, level, message });
                    return;
                }
                Log(DateTime.Now, level, message);
            }
        }
    }

    internal class DbOperationInformation {
        public System.AsyncCallback Callback { get; set; }
        public object Del { get; set; }
    }

}
