/*
 * Shared setup for the sync tests. Initializing State starts the local servers once from seed.json
 * on ports 18480 and 14331, after moving Global.AppPath and the settings path into a new temporary
 * folder. Prepare creates a table, resets the stop flags, access token and captured log, and saves
 * one config over that table. Sql returns a query's first column as strings, and Workspace finds a
 * workspace by matter number. The assembly attribute turns off parallel test runs because every
 * test shares these statics.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;
using zalreTec;
using zalreTec.Data;
using zalreTec.LinkObjects;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zalreTec.Tests
{
    /// <summary>
    /// Starts the stand-ins once, on the ports in this project's App.config, with stubs/seed.json,
    /// and points the program's files at a folder of its own.
    /// </summary>
    static class TestSetup
    {
        public const string ConnectionString = "Server=tcp:127.0.0.1,14331;User Id=test;Password=test";
        /// <summary>
        /// Holds the seed data returned by Stubs.StandIns.Start; tests read it, and lock it, to
        /// inspect workspaces, lookups, folders and documents.
        /// </summary>
        public static readonly Stubs.Seed State = Start();
        /// <summary>
        /// ListSink adds to this list and Prepare clears it; both lock the list itself.
        /// </summary>
        public static readonly List<string> Messages = new List<string>();

        // Runs Start before any member is used.
        static TestSetup()
        {
        }

        private static Stubs.Seed Start()
        {
            // The GUID gives each test run its own folder for logs and settings.
            Global.AppPath = Path.Combine(Path.GetTempPath(), "zalreTec-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Global.AppPath, "bin"));
            Directory.CreateDirectory(Path.Combine(Global.AppPath, "Settings"));
            Global.UserSettingsPath = Path.Combine(Global.AppPath, "Settings", "settings.json");
            // seed.json is read from the test output folder; port 18480 matches the host in the
            // link URLs and 14331 the port in ConnectionString.
            return Stubs.StandIns.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"), 18480, 14331);
        }

        /// <summary>
        /// A new table with the given rows (Client, Matter, Practice Area), a settings file with
        /// one config over it with every flag on, signed out, and the log collected in Messages.
        /// </summary>
        public static LinkConfig Prepare(string table, params string[][] rows)
        {
            // Result starts as NULL in every row, so the config's Query selects each row until a
            // result is written into it.
            Sql("CREATE TABLE " + table + " (ID INTEGER PRIMARY KEY, Client TEXT, [Client Description] TEXT, Matter TEXT, [Matter Description] TEXT, [Practice Area] TEXT, Result TEXT)");
            // Values follow column order; null becomes SQL NULL and any other value is quoted, so
            // { "1001", null, ... } gives VALUES ('1001', NULL, ...).
            foreach (string[] row in rows)
                Sql("INSERT INTO " + table + " (Client, [Client Description], Matter, [Matter Description], [Practice Area]) VALUES ("
                    + string.Join(", ", row.Select(v => v == null ? "NULL" : "'" + v + "'")) + ")");

            // Clears stop flags that a previous run may have set.
            Global.StopService = Global.CanStop = Global.ConsoleStop = false;
            new NetDocuments().AccessToken = "";
            lock (Messages)
                Messages.Clear();
            // Replaces the global Serilog logger so that every event goes to Messages through
            // ListSink.
            Log.Logger = new LoggerConfiguration().WriteTo.Sink(new ListSink()).CreateLogger();

            // UpdateTable, UpdateIDParameter and UpdateResultParameter name the table, key column
            // and result column that results are written to.
            LinkConfig config = new LinkConfig
            {
                Authentication = "Client", ConnectionString = ConnectionString, Query = "SELECT * FROM " + table + " WHERE Result IS NULL",
                RepositoryID = "CA-DEMO", CabinetID = "NG-DEMO", InsertMissingLookupValues = true, InitializeWorkspace = true,
                UpdateWorkspaceProfiles = true, UpdateFolderProfiles = true, UpdateDocumentProfiles = true,
                CreateWorkspaceLink = true, WorkspaceLinkFolder = "folder-links",
                UpdateTable = table, UpdateIDParameter = "ID", UpdateResultParameter = "Result"
            };
            Save(config);
            return config;
        }

        public static void Save(LinkConfig config, int interval = 0)
        {
            // Each call rewrites the whole file with this one config, so changes to a config
            // returned by Prepare count only after Save is called again.
            new LinkConfigurations { Configs = new List<LinkConfig> { config }, Interval = interval }.Save(Global.UserSettingsPath);
        }

        public static List<string> Sql(string sql)
        {
            // Collects column 0 of every row, with null for DBNull; a statement that returns no
            // rows gives an empty list, and GetString expects a text column.
            List<string> values = new List<string>();
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        values.Add(reader.IsDBNull(0) ? null : reader.GetString(0));
            }
            return values;
        }

        public static Stubs.StubItem Workspace(string matter)
        {
            // Returns the first workspace whose attribute 2 equals the matter, or null if none
            // does, while State is locked.
            lock (State)
                return State.Workspaces.FirstOrDefault(w => w.Profile.TryGetValue(2, out string value) && value == matter);
        }

        /// <summary>
        /// Serilog sink that renders each event's message template with its properties into
        /// Messages.
        /// </summary>
        private class ListSink : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
                lock (Messages)
                    Messages.Add(logEvent.RenderMessage());
            }
        }
    }
}
