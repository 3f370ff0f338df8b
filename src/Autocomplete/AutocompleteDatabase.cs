/*
 * Keeps a local SQLite store of component types, saved definitions, placed instances and counts of
 * wires between type ports, and ranks likely neighbours from those counts. Initialize runs native
 * path setup, provider init, schema creation and writer start in that order, and a failure in
 * provider or schema skips the rest and makes the suggestion queries return empty lists. Every
 * write is queued as a delegate and run in arrival order on one background thread with its own
 * fresh connection, while reads open a connection on the caller's thread. A read therefore sees no
 * write that is still waiting in the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace Bedrock.Autocomplete
{
    internal static class AutocompleteDatabase
    {
        /// <summary>
        /// Lives in the roaming application data folder; EnsureSchema creates the folder before the
        /// first open.
        /// </summary>
        private static readonly string DbPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Grasshopper", "bedrock.db");

        /// <summary>
        /// WriterLoop runs queued writes one at a time in first-in first-out order, so a definition
        /// upsert enqueued before an instance upsert is stored before the instance looks up its id.
        /// </summary>
        private static readonly ConcurrentQueue<Action<SqliteConnection>> _writeQueue = new();
        private static Thread? _writerThread;
        /// <summary>
        /// volatile so the writer thread sees Shutdown's change on its next loop check without a
        /// lock.
        /// </summary>
        private static volatile bool _running;
        /// <summary>
        /// Set by a provider or schema failure and never cleared, so after one failed Initialize
        /// every later call also returns false.
        /// </summary>
        private static bool _initFailed;

        private static string ConnectionString => $"Data Source={DbPath}";

        /// <summary>
        /// Returns true when the provider, schema and writer are all ready. Calling it again
        /// re-runs the schema script, whose statements all use IF NOT EXISTS, and does not start a
        /// second writer.
        /// </summary>
        public static bool Initialize()
        {
            RegisterNativeResolver();
            InitSqliteProvider();
            if (!_initFailed) EnsureSchema();
            if (!_initFailed) StartWriter();
            return !_initFailed;
        }

        public static void Shutdown()
        {
            // The writer leaves its loop at the next check, at most about 50 ms later when idle;
            // actions still in the queue are not run.
            _running = false;
        }

        #region Native Resolver (Yak assembly placement)
        /// <summary>
        /// Puts the bundled native folder for the process bitness at the front of PATH so the
        /// native SQLite library placed next to the plugin can be found when the provider loads it;
        /// it must run before InitSqliteProvider. A failure here is only logged and does not stop
        /// initialization.
        /// </summary>
        private static void RegisterNativeResolver()
        {
            try
            {
                var pluginDir = Path.GetDirectoryName(typeof(AutocompleteDatabase).Assembly.Location)!;
                var arch = Environment.Is64BitProcess ? "win-x64" : "win-x86";
                var nativeDir = Path.Combine(pluginDir, "runtimes", arch, "native");

                if (Directory.Exists(nativeDir))
                {
                    var path = Environment.GetEnvironmentVariable("PATH") ?? "";
                    // The Contains check keeps repeated Initialize calls from prepending the same
                    // folder again.
                    if (!path.Contains(nativeDir))
                        Environment.SetEnvironmentVariable("PATH", nativeDir + ";" + path);
                }
            }
            catch (Exception ex)
            {
                BedrockLog.Error("Autocomplete: native resolver setup failed", ex);
            }
        }
        #endregion

        #region Provider Init
        private static void InitSqliteProvider()
        {
            try
            {
                // Binds the SQLite ADO.NET layer to its native provider; no connection can open
                // before this succeeds.
                SQLitePCL.Batteries_V2.Init();
            }
            catch (Exception ex)
            {
                BedrockLog.Error("Autocomplete: SQLite provider init failed", ex);
                _initFailed = true;
            }
        }
        #endregion

        #region Schema
        private static void EnsureSchema()
        {
            try
            {
                // SQLite creates the file on open but not its parent folders, so the Grasshopper
                // folder is created first.
                Directory.CreateDirectory(Path.GetDirectoryName(DbPath)!);
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();

                using var cmd = conn.CreateCommand();
                // type_connection's key includes both port names, so each port pair between two
                // types keeps its own count.
                cmd.CommandText = @"
                    CREATE TABLE IF NOT EXISTS type_node (
                        type_id TEXT PRIMARY KEY,
                        name TEXT NOT NULL,
                        category TEXT,
                        subcategory TEXT,
                        plugin TEXT,
                        input_types TEXT,
                        output_types TEXT
                    );

                    CREATE TABLE IF NOT EXISTS definition_node (
                        id INTEGER PRIMARY KEY AUTOINCREMENT,
                        file_path TEXT NOT NULL UNIQUE,
                        file_hash TEXT,
                        last_seen TEXT
                    );

                    CREATE TABLE IF NOT EXISTS instance_node (
                        instance_guid TEXT PRIMARY KEY,
                        type_id TEXT NOT NULL,
                        nickname TEXT,
                        definition_id INTEGER,
                        FOREIGN KEY (type_id) REFERENCES type_node(type_id),
                        FOREIGN KEY (definition_id) REFERENCES definition_node(id)
                    );

                    CREATE TABLE IF NOT EXISTS type_connection (
                        from_type_id TEXT NOT NULL,
                        to_type_id TEXT NOT NULL,
                        from_port TEXT,
                        to_port TEXT,
                        count INTEGER NOT NULL DEFAULT 1,
                        PRIMARY KEY (from_type_id, to_type_id, from_port, to_port),
                        FOREIGN KEY (from_type_id) REFERENCES type_node(type_id),
                        FOREIGN KEY (to_type_id) REFERENCES type_node(type_id)
                    );

                    CREATE INDEX IF NOT EXISTS idx_tc_from ON type_connection(from_type_id);
                    CREATE INDEX IF NOT EXISTS idx_tc_to ON type_connection(to_type_id);
                ";
                cmd.ExecuteNonQuery();

                BedrockLog.Debug($"Autocomplete: DB ready at {DbPath}");
            }
            catch (Exception ex)
            {
                BedrockLog.Error("Autocomplete DB init failed", ex);
                _initFailed = true;
            }
        }

        private static void TryRecreate()
        {
            try
            {
                if (File.Exists(DbPath)) File.Delete(DbPath);
            }
            catch (Exception ex)
            {
                BedrockLog.Error("Autocomplete DB recreate failed", ex);
            }
        }
        #endregion

        #region Writer Thread
        /// <summary>
        /// The _running guard means only one writer thread is started while the loop is running.
        /// </summary>
        private static void StartWriter()
        {
            if (_running) return;
            _running = true;
            // A background thread does not keep the host process alive at exit.
            _writerThread = new Thread(WriterLoop) { IsBackground = true, Name = "Bedrock.Autocomplete.Writer" };
            _writerThread.Start();
        }

        private static void WriterLoop()
        {
            while (_running)
            {
                if (_writeQueue.TryDequeue(out var action))
                {
                    try
                    {
                        // A fresh connection per action keeps the connection on the writer thread;
                        // an exception from one action is logged and the loop goes on with the
                        // next.
                        using var conn = new SqliteConnection(ConnectionString);
                        conn.Open();
                        action(conn);
                    }
                    catch (Exception ex)
                    {
                        BedrockLog.Error("Autocomplete write failed", ex);
                    }
                }
                else
                {
                    // When the queue is empty the thread waits 50 ms before polling again.
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Any delegate can be queued; it runs later on the writer thread and its errors reach only
        /// the log, never the caller.
        /// </summary>
        public static void Enqueue(Action<SqliteConnection> action) => _writeQueue.Enqueue(action);
        #endregion

        #region Node Upserts
        /// <summary>
        /// Queues an insert that keeps the first stored row for a type id: a later call with a
        /// different name or category is ignored by ON CONFLICT DO NOTHING. Null optional values
        /// are stored as SQL NULL.
        /// </summary>
        public static void UpsertTypeNode(string typeId, string name, string? category, string? subcategory,
            string plugin, string? inputTypes, string? outputTypes)
        {
            Enqueue(conn =>
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    INSERT INTO type_node (type_id, name, category, subcategory, plugin, input_types, output_types)
                    VALUES (@id, @name, @cat, @sub, @plugin, @in, @out)
                    ON CONFLICT(type_id) DO NOTHING";
                cmd.Parameters.AddWithValue("@id", typeId);
                cmd.Parameters.AddWithValue("@name", name);
                cmd.Parameters.AddWithValue("@cat", (object?)category ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@sub", (object?)subcategory ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@plugin", (object?)plugin ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@in", (object?)inputTypes ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@out", (object?)outputTypes ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Queues an insert keyed on file path; when the path is already stored only last_seen is
        /// refreshed to the current UTC time in round-trip format, and the first file hash is kept.
        /// </summary>
        public static void UpsertDefinition(string filePath, string? fileHash)
        {
            Enqueue(conn =>
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    INSERT INTO definition_node (file_path, file_hash, last_seen)
                    VALUES (@path, @hash, @seen)
                    ON CONFLICT(file_path) DO UPDATE SET last_seen = @seen";
                cmd.Parameters.AddWithValue("@path", filePath);
                cmd.Parameters.AddWithValue("@hash", (object?)fileHash ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@seen", DateTime.UtcNow.ToString("o"));
                cmd.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Queues an insert that links an instance to the definition row for filePath. The id
        /// lookup runs inside the same queued action, so it sees any definition upsert queued
        /// earlier. When filePath is null the equality test matches no row, ExecuteScalar yields
        /// null, and definition_id is stored as NULL. An existing instance guid is left unchanged.
        /// </summary>
        public static void UpsertInstance(string instanceGuid, string typeId, string? nickname, string? filePath)
        {
            Enqueue(conn =>
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT id FROM definition_node WHERE file_path = @path";
                cmd.Parameters.AddWithValue("@path", (object?)filePath ?? DBNull.Value);
                var defId = cmd.ExecuteScalar();

                using var cmd2 = conn.CreateCommand();
                cmd2.CommandText = @"
                    INSERT INTO instance_node (instance_guid, type_id, nickname, definition_id)
                    VALUES (@guid, @type, @nick, @def)
                    ON CONFLICT(instance_guid) DO NOTHING";
                cmd2.Parameters.AddWithValue("@guid", instanceGuid);
                cmd2.Parameters.AddWithValue("@type", typeId);
                cmd2.Parameters.AddWithValue("@nick", (object?)nickname ?? DBNull.Value);
                cmd2.Parameters.AddWithValue("@def", defId ?? DBNull.Value);
                cmd2.ExecuteNonQuery();
            });
        }
        #endregion

        #region Connection Edges
        /// <summary>
        /// Queues an upsert that starts a port pair at 1 and adds 1 on each later call; three calls
        /// for the same types and ports leave count 3.
        /// </summary>
        public static void IncrementTypeConnection(string fromTypeId, string toTypeId, string? fromPort, string? toPort)
        {
            Enqueue(conn =>
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    INSERT INTO type_connection (from_type_id, to_type_id, from_port, to_port, count)
                    VALUES (@from, @to, @fp, @tp, 1)
                    ON CONFLICT(from_type_id, to_type_id, from_port, to_port)
                    DO UPDATE SET count = count + 1";
                cmd.Parameters.AddWithValue("@from", fromTypeId);
                cmd.Parameters.AddWithValue("@to", toTypeId);
                // A missing port is stored as "", since NULLs never clash in the key and would
                // insert a new row each time.
                cmd.Parameters.AddWithValue("@fp", fromPort ?? "");
                cmd.Parameters.AddWithValue("@tp", toPort ?? "");
                cmd.ExecuteNonQuery();
            });
        }
        #endregion

        #region Query Helpers
        /// <summary>
        /// Reads on the caller's thread, so a definition still in the write queue is reported as
        /// absent; any error also yields false.
        /// </summary>
        public static bool DefinitionExists(string filePath)
        {
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT 1 FROM definition_node WHERE file_path = @path LIMIT 1";
                cmd.Parameters.AddWithValue("@path", filePath);
                return cmd.ExecuteScalar() != null;
            }
            catch { return false; }
        }

        /// <summary>
        /// True when one of the instances is recorded already, e.g. placed and wired while its
        /// document was still unsaved.
        /// </summary>
        public static bool AnyInstanceExists(IEnumerable<string> instanceGuids)
        {
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT 1 FROM instance_node WHERE instance_guid = @guid LIMIT 1";
                // One parameter is rebound for each guid, and the loop stops at the first hit; an
                // empty sequence yields false.
                var guid = cmd.Parameters.Add("@guid", SqliteType.Text);
                foreach (var instanceGuid in instanceGuids)
                {
                    guid.Value = instanceGuid;
                    if (cmd.ExecuteScalar() != null) return true;
                }
                return false;
            }
            catch { return false; }
        }
        #endregion

        #region Read Queries
        /// <summary>
        /// Ranks target types wired from fromTypeId's port by summed count, highest first, at most
        /// limit rows. Summing across to_port means counts of 3 into one input and 2 into another
        /// input of the same target give that target a total of 5.
        /// </summary>
        public static List<AutocompleteSuggestion> GetDownstreamSuggestions(string fromTypeId, string? fromPort, int limit = 10)
        {
            if (_initFailed) return new List<AutocompleteSuggestion>();

            return QuerySuggestions(@"SELECT t.type_id, t.name, t.category, t.subcategory, SUM(tc.count) as total
                  FROM type_connection tc
                  JOIN type_node t ON t.type_id = tc.to_type_id
                  WHERE tc.from_type_id = @typeId AND tc.from_port = @port
                  GROUP BY t.type_id, t.name, t.category, t.subcategory
                  ORDER BY total DESC
                  LIMIT @limit", fromTypeId, fromPort, limit);
        }

        /// <summary>
        /// Mirror of the downstream query: ranks source types wired into toTypeId's port, summing
        /// their counts across from_port.
        /// </summary>
        public static List<AutocompleteSuggestion> GetUpstreamSuggestions(string toTypeId, string? toPort, int limit = 10)
        {
            if (_initFailed) return new List<AutocompleteSuggestion>();

            return QuerySuggestions(@"SELECT t.type_id, t.name, t.category, t.subcategory, SUM(tc.count) as total
                  FROM type_connection tc
                  JOIN type_node t ON t.type_id = tc.from_type_id
                  WHERE tc.to_type_id = @typeId AND tc.to_port = @port
                  GROUP BY t.type_id, t.name, t.category, t.subcategory
                  ORDER BY total DESC
                  LIMIT @limit", toTypeId, toPort, limit);
        }

        private static List<AutocompleteSuggestion> QuerySuggestions(string sql, string typeId, string? port, int limit)
        {
            var results = new List<AutocompleteSuggestion>();
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@typeId", typeId);
                // Null becomes "" here, matching how IncrementTypeConnection stores a missing
                // port, so a lookup with no port finds edges recorded with none.
                cmd.Parameters.AddWithValue("@port", port ?? "");
                cmd.Parameters.AddWithValue("@limit", limit);

                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Category and subcategory may be NULL in type_node and come back as null;
                    // column 4 is the SUM total.
                    results.Add(new AutocompleteSuggestion
                    {
                        TypeId = reader.GetString(0),
                        Name = reader.GetString(1),
                        Category = reader.IsDBNull(2) ? null : reader.GetString(2),
                        Subcategory = reader.IsDBNull(3) ? null : reader.GetString(3),
                        Count = reader.GetInt32(4),
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and the rows read before it, possibly none, are returned.
                BedrockLog.Error("Autocomplete query failed", ex);
            }
            return results;
        }

        /// <summary>
        /// True once type_node holds at least one row; unlike the suggestion queries it does not
        /// check _initFailed, and any error yields false.
        /// </summary>
        public static bool IsSeeded()
        {
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT 1 FROM type_node LIMIT 1";
                return cmd.ExecuteScalar() != null;
            }
            catch { return false; }
        }
        #endregion
    }
}
