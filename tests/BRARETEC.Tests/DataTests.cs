/*
 * Tests the static DataManager helpers without a server, then runs DataBase and DataManager
 * against a live MySQL-compatible server. The live tests open and close databases by group,
 * forward state and log events, and run commands both synchronously and queued. Failing commands
 * are expected to be logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using MySql.Data.MySqlClient;
using Xunit;
using BRARETEC.Data;
using BRARETEC.Logging;

namespace BRARETEC.Tests
{
    public class DataManagerTests
    {
        [Fact]
        public void CreatesConnectionStringsFromTheGivenParts()
        {
            // Only non-empty parts appear, in the order User Id, Password, Server, DataBase, Port;
            // the null part is dropped like an empty one.
            Assert.Equal("User Id=user;Password=pw;Server=srv;DataBase=db;Port=3306", DataManager.CreateConnectionString("srv", "db", "3306", "", null, "", "user", "pw"));
            Assert.Equal("Provider=prov;Data Source=file;Initial Catalog=cat", DataManager.CreateConnectionString("", "", "", "prov", "file", "cat", "", ""));
            // With every part empty, the result is the empty string.
            Assert.Equal("", DataManager.CreateConnectionString("", "", "", "", "", "", "", ""));
        }

        [Fact]
        public void CreateDataTableLeavesRowsAdded()
        {
            var table = DataManager.CreateDataTable(new List<DataColumn> { new DataColumn("id", typeof(int)), new DataColumn("name") }, new List<object[]> { new object[] { 1, "a" }, new object[] { 2, "b" } });
            Assert.Equal(new[] { "a", "b" }, table.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            // The rows stay in the Added state, so an adapter Update would insert them.
            Assert.All(table.Rows.Cast<DataRow>(), r => Assert.Equal(DataRowState.Added, r.RowState));
        }

        [Fact]
        public void ProviderFactoriesAndNames()
        {
            Assert.IsType<MySqlClientFactory>(DataManager.GetProviderFactory(DBType.MySQL));
            Assert.IsType<SqlClientFactory>(DataManager.GetProviderFactory(DBType.MSSQL));
            // No factory comes back for CE 4.0, and an unknown enum value gets an empty invariant
            // name.
            Assert.Null(DataManager.GetProviderFactory(DBType.MSSQLCE40));
            Assert.Equal("MySql.Data.MySqlClient", DataManager.GetProviderInvariantName(DBType.MySQL));
            Assert.Equal("System.Data.SqlServerCe.3.5", DataManager.GetProviderInvariantName(DBType.MSSQLCE35));
            Assert.Equal("", DataManager.GetProviderInvariantName((DBType)99));
            Assert.Null(DataManager.CreateConnection(null));
            // The Replace lets the check pass whatever keyword case the provider shows in
            // ConnectionString.
            Assert.Equal("Server=x", DataManager.CreateConnection(DBType.MySQL, "Server=x").ConnectionString.Replace("server", "Server"));
        }
    }

    /// <summary>
    /// Runs against the MariaDB server that tests/run.sh starts; BRARETEC_TEST_DB names it.
    /// </summary>
    public class DataBaseTests
    {
        private static readonly string ConnectionString = Environment.GetEnvironmentVariable("BRARETEC_TEST_DB") ?? "Server=127.0.0.1;Port=3306;Database=braretec_test;User Id=braretec;Password=braretec";
        /// <summary>
        /// One factory creates every command, parameter, adapter and command builder below.
        /// </summary>
        private static readonly DbProviderFactory Factory = DataManager.GetProviderFactory(DBType.MySQL);

        private static DataBaseSettings Settings(string group, string connectionString = null)
        {
            return new DataBaseSettings { Type = DBType.MySQL, ConnectionString = connectionString ?? ConnectionString, Group = group };
        }

        private static DbCommand Command(string sql, params object[] values)
        {
            DbCommand cmd = Factory.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = Factory.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i];
                cmd.Parameters.Add(parameter);
            }
            return cmd;
        }

        [Fact]
        public void ManagerOpensAndClosesGroupsAndForwardsEvents()
        {
            var manager = new DataManager();
            DataBase first = manager.CreateDataBase(Settings("first"), false);
            DataBase second = DataManager.CreateDataBase(null, Settings("second"), false);
            manager.Add("first", first);
            manager.Add("second", second);
            var states = new List<ConnectionState>();
            var logs = new List<LogLevel>();
            // Only first may raise this event, because second is never opened.
            manager.ConnectionStateChanged += (db, state) => { Assert.Same(first, db); states.Add(state); };
            manager.Log += (t, level, message) => logs.Add(level);

            // OpenGroup opens only the database whose Group matches and logs one Information
            // entry.
            manager.OpenGroup("first");
            Assert.Equal(ConnectionState.Open, first.State);
            Assert.Equal(ConnectionState.Closed, second.State);
            Assert.Equal(ConnectionState.Open, states.Last());
            Assert.Equal(new[] { LogLevel.Information }, logs.ToArray());

            // CloseAll also closes first, and the handler sees Closed.
            manager.CloseAll();
            Assert.Equal(ConnectionState.Closed, first.State);
            Assert.Equal(ConnectionState.Closed, states.Last());
        }

        [Fact]
        public void WrongPasswordLeavesTheDatabaseClosedWithAnErrorEntry()
        {
            var db = new DataBase(null, Factory, Settings("bad", ConnectionString.Replace("Password=braretec", "Password=wrong")));
            var logs = new List<LogLevel>();
            db.Log += (t, level, message) => logs.Add(level);

            // Open does not throw on bad credentials; it logs one Error entry and leaves the state
            // Closed.
            db.Open();

            Assert.Equal(ConnectionState.Closed, db.State);
            Assert.Equal(new[] { LogLevel.Error }, logs.ToArray());
        }

        [Fact]
        public void RunsCommandsFillsAndUpdates()
        {
            var manager = new DataManager();
            DataBase db = manager.CreateDataBase(Settings("work"), true);
            manager.Add("work", db);
            var logs = new List<string>();
            db.Log += (t, level, message) => logs.Add(level + " " + message);
            try
            {
                db.ExecuteNonQuery(Command("DROP TABLE IF EXISTS runners"));
                db.ExecuteNonQuery(Command("CREATE TABLE runners (id INT PRIMARY KEY, name VARCHAR(40))"));
                foreach (var runner in new[] { "Anna", "Ben", "Cleo" })
                    Assert.Equal(1, db.ExecuteNonQuery(Command("INSERT INTO runners (id, name) VALUES (@p0, @p1)", runner.Length * 10 + runner[0], runner)));

                // Convert.ToInt64 makes the check independent of the exact type COUNT(*) comes
                // back as.
                Assert.Equal(3L, Convert.ToInt64(db.ExecuteScalar(Command("SELECT COUNT(*) FROM runners"))));

                DbDataAdapter adapter = Factory.CreateDataAdapter();
                adapter.SelectCommand = Command("SELECT id, name FROM runners ORDER BY name");
                // The builder produces the UPDATE that Update needs from the select and the
                // primary key id.
                DbCommandBuilder builder = Factory.CreateCommandBuilder();
                builder.DataAdapter = adapter;
                var table = new DataTable();
                Assert.Equal(3, db.Fill(adapter, table));
                Assert.Equal("Anna", table.Rows[0]["name"]);

                table.Rows[0]["name"] = "Anne";
                // One changed row means one updated row, and the check below reads it back.
                Assert.Equal(1, db.Update(adapter, table));
                Assert.Equal("Anne", db.ExecuteScalar(Command("SELECT name FROM runners WHERE name LIKE @p0", "An%")));

                using (DbDataReader reader = db.ExecuteReader(Command("SELECT name FROM runners ORDER BY name")))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("Anne", reader.GetString(0));
                }

                var counts = new List<int>();
                // The handler may run on another thread, so counts is locked; a queued command
                // gives 1 and its completion gives 0.
                manager.CommandQueueCountChanged += (d, count) => { lock (counts) counts.Add(count); };
                object asyncCount = null;
                var done = new ManualResetEventSlim();
                db.BeginExecuteScalar(Command("SELECT COUNT(*) FROM runners"), r =>
                {
                    asyncCount = db.EndExecuteScalar(r);
                    done.Set();
                });
                // The callback sets the event after EndExecuteScalar; waiting a bounded time keeps
                // a stuck queue from hanging the test.
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal(3L, Convert.ToInt64(asyncCount));
                lock (counts) Assert.Equal(new[] { 1, 0 }, counts);
                Assert.Equal(0, db.CommandQueueCount);

                // A bad query gives null from ExecuteScalar and -1 from ExecuteNonQuery, each with
                // an Error log entry, two in all.
                Assert.Null(db.ExecuteScalar(Command("SELEC nothing")));
                Assert.Equal(-1, db.ExecuteNonQuery(Command("DELETE FROM missing_table")));
                Assert.Equal(2, logs.Count(l => l.StartsWith("Error ")));
            }
            finally
            {
                // The table is dropped and all connections closed even when an assert fails.
                db.ExecuteNonQuery(Command("DROP TABLE IF EXISTS runners"));
                manager.CloseAll();
            }
        }
    }
}
