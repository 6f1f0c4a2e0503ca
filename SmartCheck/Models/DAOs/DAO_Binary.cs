/*
 * Reads and deletes binary attachment records held in the two SQLite connections exposed by
 * GlobalKeys, SyncDatabase and ReportsDatabase. Each method builds one parameterized query, binds
 * the caller's identifier to its ? placeholder and maps the rows onto DO_Binary, so the class
 * keeps no state. Some methods take the connection as a parameter and the others pick SyncDatabase
 * or ReportsDatabase themselves. GetBinaryByHashSync merges both connections through the private
 * GetBinaryByHashDB helper.
 */
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SmartCheck.Models.DAOs {
    public class DAO_Binary {

        /// <summary>
        /// Returns the binaries linked to an item through DO_ItemBinary in SyncDatabase, newest
        /// ChangedAt first. Only the name, extension, URL and path columns are selected, so the
        /// other DO_Binary properties keep their defaults.
        /// </summary>
        public static Task<List<DO_Binary>> GetBinaryReadDB(string itemUid) {
            string query = $"SELECT DO_Binary.BinaryName, DO_Binary.BinaryExt, DO_Binary.BinaryUrl, DO_Binary.BinaryPath " +
                $"FROM DO_Binary " +
                $"JOIN DO_ItemBinary ON (DO_Binary.BinaryUid = DO_ItemBinary.BinaryUid) " +
                $"WHERE DO_ItemBinary.ItemUid  =? ORDER BY DO_Binary.ChangedAt DESC";
            return GlobalKeys.SyncDatabase.QueryAsync<DO_Binary>(query, itemUid);
        }

        /// <summary>
        /// Runs on whichever connection the caller passes, so the same join through
        /// DO_ReportItemBinary works on either database; rows come back newest first.
        /// </summary>
        public static Task<List<DO_Binary>> GetBinaryByReportItem(string reportItemUid, SQLite.SQLiteAsyncConnection databse) {

            string query = $"SELECT DO_Binary.* " +
                            $"FROM DO_Binary " +
                            $"JOIN DO_ReportItemBinary " +
                            $"  ON (DO_ReportItemBinary.BinaryUid= DO_Binary.BinaryUid) " +
                            $"WHERE ReportItemUid=? ORDER BY DO_Binary.ChangedAt DESC";

            return databse.QueryAsync<DO_Binary>(query, reportItemUid);

        }

        /// <summary>
        /// The argument is bound to rb.ReportUid, and only links with Enabled = 1 are kept; the
        /// link's Enabled value is returned under the Enabled column name.
        /// </summary>
        public static Task<List<DO_Binary>> GetBinaryByAction(string actionItemUid, SQLite.SQLiteAsyncConnection databse) {

            string query = $"SELECT DO_Binary.*, rb.Enabled AS Enabled " +

                                        $"FROM DO_Binary " +
                                        $"JOIN DO_ReportBinary rb " +
                                        $"  ON (rb.BinaryUid= DO_Binary.BinaryUid) " +
                                        $"WHERE rb.ReportUid=? " +
                                        $"AND rb.Enabled=1  ORDER BY DO_Binary.ChangedAt DESC";

            return databse.QueryAsync<DO_Binary>(query, actionItemUid);

        }

        /// <summary>
        /// Rows without a BinaryUrl are excluded, so a record with no URL yields null just like a
        /// missing one.
        /// </summary>
        public static async Task<DO_Binary> GetBinaryByUID(string binaryUid) {
            string query = $"SELECT DO_Binary.BinaryUrl," +
                      $"       DO_Binary.BinaryName," +
                      $"       DO_Binary.BinaryUid," +
                      $"       DO_Binary.BinaryExt " +
                      $"FROM DO_Binary " +
                      $"WHERE DO_Binary.BinaryUid=? " +
                      $"       AND DO_Binary.BinaryUrl IS NOT NULL";

            var binaries = await GlobalKeys.SyncDatabase.QueryAsync<DO_Binary>(query, binaryUid);
            return binaries.FirstOrDefault();
        }

        /// <summary>
        /// Removes matching rows from ReportsDatabase only; any row in SyncDatabase stays.
        /// </summary>
        public static async Task DeleteBinaryReportByUID(string binaryUID) {
            await GlobalKeys.ReportsDatabase.ExecuteAsync("DELETE FROM DO_Binary WHERE BinaryUid = ? ", binaryUID);
        }

        /// <summary>
        /// All columns, no URL filter, run against ReportsDatabase; null when nothing matches.
        /// </summary>
        public static async Task<DO_Binary> GetBinaryByUIDReportDB(string binaryUid) {
            string query = $"SELECT * FROM DO_Binary " +
                      $"WHERE DO_Binary.BinaryUid=?";

            var binaries = await GlobalKeys.ReportsDatabase.QueryAsync<DO_Binary>(query, binaryUid);
            return binaries.FirstOrDefault();
        }

        /// <summary>
        /// The same all-columns lookup, run against SyncDatabase, returning the first row or null.
        /// </summary>
        public static async Task<DO_Binary> GetBinaryByUIDReportDBSync(string binaryUid) {
            string query = $"SELECT * FROM DO_Binary " +
                      $"WHERE DO_Binary.BinaryUid=?";

            var binaries = await GlobalKeys.SyncDatabase.QueryAsync<DO_Binary>(query, binaryUid);
            return binaries.FirstOrDefault();
        }

        /// <summary>
        /// Template documents come back unordered, and BinarySha256 is selected so the results can
        /// be matched with the hash lookups in this class.
        /// </summary>
        public static Task<List<DO_Binary>> GetTemplateDocumentsDB(string templateUid) {
            string query = $"SELECT DO_Binary.BinaryName," +
                $"        DO_Binary.BinaryExt," +
                $"        DO_Binary.BinaryUrl," +
                $"        DO_Binary.BinaryPath," +
                $"        DO_Binary.BinarySha256 " +
                $"FROM DO_Binary" +
                $"      JOIN DO_TemplateBinary ON (DO_Binary.BinaryUid = DO_TemplateBinary.BinaryUid) " +
                $"WHERE DO_TemplateBinary.TemplateUid  =? ";
            return GlobalKeys.SyncDatabase.QueryAsync<DO_Binary>(query, templateUid);
        }

        /// <summary>
        /// Searches ReportsDatabase only; GetBinaryByHashSync also covers SyncDatabase.
        /// </summary>
        public static Task<List<DO_Binary>> GetBinaryByHash(string hash) {

            string query =
                                        "SELECT DO_Binary.* FROM " +
                                        " DO_Binary " +
                                        "WHERE BinarySha256=? ORDER BY DO_Binary.ChangedAt DESC";

            return GlobalKeys.ReportsDatabase.QueryAsync<DO_Binary>(query, hash);
        }


        /// <summary>
        /// ReportsDatabase rows take precedence: a SyncDatabase row is dropped when a
        /// ReportsDatabase row shares its BinaryUid. Example: reports {A enabled} and sync {A, B
        /// enabled, C disabled} give [A from reports, B].
        /// </summary>
        public static async Task<List<DO_Binary>> GetBinaryByHashSync(string hash) {

            var binariesFromReportDb = await GetBinaryByHashDB(hash, GlobalKeys.ReportsDatabase);
            var binariesFromSyncDb = await GetBinaryByHashDB(hash, GlobalKeys.SyncDatabase);

            var totalBinaries = new List<DO_Binary>();
            // With nothing in ReportsDatabase the SyncDatabase list is used whole; the Enabled
            // filter on return still applies to it.
            if (binariesFromReportDb.Count == 0) {
                totalBinaries = binariesFromSyncDb;
            } else {
                var reportBinaryUids = new HashSet<string>(binariesFromReportDb.Select(binary => binary.BinaryUid));
                var filteredBinariesFromSyncDb = binariesFromSyncDb.Where(binary => !reportBinaryUids.Contains(binary.BinaryUid)).ToList();
                totalBinaries = binariesFromReportDb.Concat(filteredBinariesFromSyncDb).Where(x => x.Enabled).ToList();
            }

            return totalBinaries.Where(x => x.Enabled).ToList();
        }

        /// <summary>
        /// Shared by GetBinaryByHashSync so that both connections run identical SQL.
        /// </summary>
        private static Task<List<DO_Binary>> GetBinaryByHashDB(string hash, SQLite.SQLiteAsyncConnection db) {

            string query =
                    "SELECT DO_Binary.* FROM " +
                    " DO_Binary " +
                    "WHERE BinarySha256=? ORDER BY DO_Binary.ChangedAt DESC";

            return db.QueryAsync<DO_Binary>(query, hash);
        }
    }
}
