/*
 * Keeps one SQLite async connection per database name in a process-wide singleton and offers
 * static helpers that run queries, inserts, table creation and raw statements on the connection
 * for the name given. A connection is opened the first time a name is used, through the platform
 * IDBInterface from DependencyService, and reused until DisposeConnection removes and closes it.
 * Inserts use insert-or-replace, so a row whose primary key already exists overwrites the stored
 * one.
 */
using SQLite;
using Xamarin.Forms;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Concurrent;
using System.Reactive.Subjects;

namespace weldeLix.Services.DatabaseConnection {
    public sealed class DatabaseManager : IDisposable {
        private static DatabaseManager Instance { get; }

        /// <summary>
        /// Serializes connection creation so two threads asking for the same new name cannot both
        /// open one.
        /// </summary>
        private static readonly object lockObj = new object();
        static DatabaseManager() {
            Instance = new DatabaseManager();
        }

        
        private ConcurrentDictionary<string, SQLiteAsyncConnection> _connections;

        private DatabaseManager() {
            _connections = new ConcurrentDictionary<string, SQLiteAsyncConnection>();
        }

        public static async Task<List<T>> GetAsync<T>(string db, string query) where T : new() {
            return await Instance.GetConnection(db).QueryAsync<T>(query);
        }

        public static async Task InsertAsync(string db, object obj) {
            await Instance.GetConnection(db).InsertOrReplaceAsync(obj);
        }

        /// <summary>
        /// All items go in one transaction, so an exception on any item rolls back the whole batch;
        /// the returned count is how many rows were written.
        /// </summary>
        public static async Task<int> InsertBulkAsync(string db, IEnumerable obj) {
            int inserted = 0;
            await Instance.GetConnection(db).RunInTransactionAsync((conn) => {
                foreach (var item in obj) {
                    conn.InsertOrReplace(item);
                    inserted++;
                }
            });
            Console.WriteLine("Inserted " + inserted);
            return inserted;
        }

        /// <summary>
        /// After each row is written, the item and its runtime type are posted to the main thread
        /// for onInsert subscribers; those posts run later on that thread and can reach subscribers
        /// before the transaction has committed.
        /// </summary>
        internal static async Task<int> InsertBulkAsyncObservable(string db, IEnumerable obj, Subject<(Type,Object)> onInsert) {
            int inserted = 0;
            await Instance.GetConnection(db).RunInTransactionAsync((conn) => {
                foreach (var item in obj) {
                    conn.InsertOrReplace(item);
                    Device.BeginInvokeOnMainThread(() => {
                        onInsert.OnNext((item.GetType(),item));
                    });
                    inserted++;
                }
            }).ConfigureAwait(false);
            Console.WriteLine("Inserted " + inserted);
            return inserted;
        }

        /// <summary>
        /// The binding values fill the statement's ? placeholders in order.
        /// </summary>
        public static async Task Execute(string db, string query, params object[] binding) {
            await Instance.GetConnection(db).ExecuteAsync(query, binding);
        }

        public static async Task<List<T>> GetAllAsync<T>(string db) where T : new() {
            return await Instance.GetConnection(db).Table<T>().ToListAsync();
        }

        /// <summary>
        /// Returns the query builder without running it, so callers can add filters or ordering
        /// before executing.
        /// </summary>
        public static AsyncTableQuery<T> GetAsyncTableQuery<T>(string db) where T : new() {
            return Instance.GetConnection(db).Table<T>();
        }

        public static async Task<string> GetQueryResult(string db, string query) {
            return await Instance.GetConnection(db).ExecuteScalarAsync<string>(query);
        }

        public static async Task<CreateTableResult> CreateTableIfNotExists(string db, Type type) {
            return await Instance.GetConnection(db).CreateTableAsync(type);
        }

        /// <summary>
        /// copyFromAssets only has an effect when this call creates the connection; an existing
        /// connection for the name is returned as it is.
        /// </summary>
        public static SQLiteAsyncConnection GetDBConnection(string db, bool copyFromAssets=false ) {
            return Instance.GetConnection(db, copyFromAssets);
        }

        /// <summary>
        /// After removal, the next call with this name opens a new connection.
        /// </summary>
        public static async Task DisposeConnection(string db) {
            SQLiteAsyncConnection conn;
            // Removes and closes connection
            if (Instance._connections.TryRemove(db, out conn)) {
                await conn.CloseAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Asks sqlite_master for one drop statement per table and runs each, skipping SQLite's
        /// internal sqlite_ tables; the connection stays open. Example: tables Users and Jobs give
        /// two statements, one per table.
        /// </summary>
        public static async Task DropDatabase(string db) {
            var conn = GetDBConnection(db);
            var tables = await conn.QueryAsync<StringQuery>("select 'drop table ' || name || ';' as Data from sqlite_master where type = 'table';");
            foreach(var t in tables) {
                if (!t.Data.Contains("sqlite_")) {
                    Console.WriteLine("Performing: " + t.Data);
                    await conn.ExecuteAsync(t.Data);
                }
            }
        }



        private class StringQuery {
            public string Data { get; set; }
        }


        /// <summary>
        /// Lock-free lookup first; only a miss goes to CreateConnection, which checks again under
        /// the lock.
        /// </summary>
        private SQLiteAsyncConnection GetConnection(string db, bool copyFromAssets=false) {
            SQLiteAsyncConnection con;
            if (!Instance._connections.TryGetValue(db, out con)) {
                con = CreateConnection(db, copyFromAssets);

            }
            return con;
        }

        /// <summary>
        /// Creates new connection and attempts to add it on concurrent dictionary. If it already exists returns existing connection
        /// </summary>
        /// <param name="db">The DATABASE name (not full path) to connect to or create</param>
        /// <returns>The new or existing connection with database as specified</returns>

        private SQLiteAsyncConnection CreateConnection(string db, bool copyFromAssets=false) {
            lock (lockObj) {
                SQLiteAsyncConnection x;
                if (!_connections.TryGetValue(db, out x)) {
                    x = DependencyService.Get<IDBInterface>().CreateConnection(db, copyFromAssets);
                    _connections.TryAdd(db, x);
                }
                return x;
            }
        }


        /// <summary>
        /// Starts closing each cached connection without awaiting it and leaves the dictionary
        /// entries in place.
        /// </summary>
        public void Dispose() {
            foreach(var kvp in _connections) {
                kvp.Value.CloseAsync();
            }
        }
    }
}
