/*
 * Reads attachment rows linked to report items, from the reports store or from a passed
 * connection. Lookups go by report item, by a pair of binary and report item, or by a whole report
 * through a join on DO_ReportItem.
 */
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SmartCheck.Models.DAOs
{
    public static class DAO_ReportItemBinary
    {
        public static Task<List<DO_ReportItemBinary>> GetReportItemsBinaryWriteDB(string reportItemUid)
        {
            string query = $@"SELECT * FROM DO_ReportItemBinary WHERE DO_ReportItemBinary.ReportItemUid = ? ";
            return GlobalKeys.ReportsDatabase.QueryAsync<DO_ReportItemBinary>(query, reportItemUid);
        }
        /// <summary>
        /// Selects only ReportItemBinaryUid, so the other properties stay at their defaults.
        /// Returns null when the pair has no row.
        /// </summary>
        public static Task<DO_ReportItemBinary> GetReportItemDocumentUid(string documentUid, string reportItemUid)
        {
            string query = $@"SELECT DO_ReportItemBinary.ReportItemBinaryUid FROM DO_ReportItemBinary WHERE DO_ReportItemBinary.BinaryUid = ?       AND DO_ReportItemBinary.ReportItemUid=?";
            return GlobalKeys.ReportsDatabase.FindWithQueryAsync<DO_ReportItemBinary>(query, documentUid, reportItemUid);
        }

        /// <summary>
        /// The argument is compared with DO_ReportItem.ReportUid, which gives the attachments of
        /// every item in one report.
        /// </summary>
        public static async Task<List<DO_ReportItemBinary>> GetReportsItemBinaryByReportUid(string reportItemUid, SQLiteAsyncConnection database)
        {
            string query = $@"SELECT * FROM DO_ReportItemBinary 
  INNER JOIN DO_ReportItem ON DO_ReportItem.ReportItemUid = DO_ReportItemBinary.ReportItemUid WHERE DO_ReportItem.ReportUid = ?";

            return await database.QueryAsync<DO_ReportItemBinary>(query, reportItemUid);
        }
    }
}
