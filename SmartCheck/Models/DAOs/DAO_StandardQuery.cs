/*
 * Checks whether a table of a given name exists in a connection's schema. The migrate methods call
 * it before rebuilding a table.
 */
using SmartCheck.Common;
using SQLite;
using System.Threading.Tasks;

namespace SmartCheck.Models.DAOs
{
    public class DAO_StandardQuery
    {
        /// <summary>
        /// sqlite_master holds one row per table name, so the count is 0 or 1 and converts to false
        /// or true.
        /// </summary>
        public static Task<bool> CheckTableExist(string nameTable, SQLiteAsyncConnection database)
        {
            string query = $@"SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name=? ";
            return database.ExecuteScalarAsync<bool>(query, nameTable);
        }
    }
}
