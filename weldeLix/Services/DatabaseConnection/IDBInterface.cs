using SQLite;

namespace weldeLix.Services.DatabaseConnection {
    /// <summary>
    /// Platform: opens the SQLite database of the given name (implemented on Android by weldeLix.Droid)
    /// </summary>
    public interface IDBInterface {
        /// <summary>
        /// copyFromAssets copies the bundled database of that name on first use, before opening it.
        /// </summary>
        SQLiteAsyncConnection CreateConnection(string db, bool copyFromAssets);
    }
}
