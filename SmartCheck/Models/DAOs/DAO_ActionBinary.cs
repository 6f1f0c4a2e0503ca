/*
 * Finds the DO_Binary records attached to an action report through DO_ReportBinary link rows, on
 * ReportsDatabase, SyncDatabase or a caller-supplied connection. GetActionsBinary reads the link
 * rows from both databases and resolves them to binaries through DAO_Binary. When the
 * ReportsDatabase side resolves anything, it merges the two sets by ReportBinaryUid and prefers a
 * binary found through ReportsDatabase over one from SyncDatabase. The other methods are single
 * queries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using SQLite;

namespace SmartCheck.Models.DAOs
{
    public static class DAO_ActionBinary
    {

        /// <summary>
        /// Returns the enabled link row that ties this BinaryUid to this ReportUid on the given
        /// connection, or null.
        /// </summary>
        public static Task<DO_ReportBinary> GetActionDocumentUid(string documentUid,string reportUid, SQLiteAsyncConnection database)
        {
            string queryDocumentUid = @"SELECT DO_ReportBinary.* FROM DO_ReportBinary WHERE DO_ReportBinary.BinaryUid = ?  AND DO_ReportBinary.Enabled = 1       AND DO_ReportBinary.ReportUid= ?  ";
            return database.FindWithQueryAsync<DO_ReportBinary>(queryDocumentUid, documentUid, reportUid);
        }

        /// <summary>
        /// Only the ReportBinaryUid column is selected, so the other properties of the returned
        /// object keep their defaults. It returns null when ReportsDatabase has no enabled link for
        /// the binary; the Sync variant runs the same query on SyncDatabase.
        /// </summary>
        public static Task<DO_ReportBinary> GetActionBinaryByBinaryUid(string binaryUid)
        {
            string queryBinaryByUid = @"SELECT DO_ReportBinary.ReportBinaryUid FROM DO_ReportBinary WHERE DO_ReportBinary.BinaryUid = ? AND DO_ReportBinary.Enabled = 1 ";
            return GlobalKeys.ReportsDatabase.FindWithQueryAsync<DO_ReportBinary>(queryBinaryByUid, binaryUid);
        }
        public static Task<DO_ReportBinary> GetActionBinaryByBinaryUidSync(string binaryUid)
        {
            string queryBinaryByUid = @"SELECT DO_ReportBinary.ReportBinaryUid FROM DO_ReportBinary WHERE DO_ReportBinary.BinaryUid = ? AND DO_ReportBinary.Enabled = 1 ";
            return GlobalKeys.SyncDatabase.FindWithQueryAsync<DO_ReportBinary>(queryBinaryByUid, binaryUid);
        }



        public async static Task<List<DO_ReportBinary>> GetActionsBinaryByReportUid(string reportUid, SQLiteAsyncConnection database)
        {
            List<DO_ReportBinary> binaries = new List<DO_ReportBinary>();

            string queryBinaryByReport = @"SELECT * FROM DO_ReportBinary WHERE DO_ReportBinary.ReportUid = ?";
            binaries = await database.QueryAsync<DO_ReportBinary>(queryBinaryByReport, reportUid);


            return binaries;

        }

        /// <summary>
        /// Like the method above, this returns every link row of the report, disabled ones
        /// included, or an empty list; callers filter on Enabled themselves, as GetActionsBinary
        /// does.
        /// </summary>
        public async static Task<List<DO_ReportBinary>> GetActionsBinaryByReportUidEnabled(string reportUid, SQLiteAsyncConnection database)
        {
            List<DO_ReportBinary> binaries = new List<DO_ReportBinary>();

            string queryBinaryByReport = @"SELECT * FROM DO_ReportBinary WHERE DO_ReportBinary.ReportUid = ?  ";
            binaries = await database.QueryAsync<DO_ReportBinary>(queryBinaryByReport, reportUid);


            return binaries;

        }


        public async static Task<List<DO_Binary>> GetActionsBinary(string reportUid)
        {
            List<DO_ReportBinary> reportActionBinaries = await DAO_ActionBinary.GetActionsBinaryByReportUidEnabled(reportUid, GlobalKeys.ReportsDatabase);
            List<DO_ReportBinary> reportActionBinariesSync = await DAO_ActionBinary.GetActionsBinaryByReportUidEnabled(reportUid, GlobalKeys.SyncDatabase);
            List<DO_Binary> actionBinaries = new List<DO_Binary>();
            List<DO_Binary> actionBinariesSync = new List<DO_Binary>();

            // Local links are resolved here without checking Enabled, while sync links and sync
            // binaries must both be enabled.
            foreach (var binary in reportActionBinaries)
            {
                DO_Binary binaryReportDB = await DAO_Binary.GetBinaryByUIDReportDB(binary.BinaryUid);
                if (binaryReportDB != null)
                {
                    actionBinaries.Add(binaryReportDB);
                }
            }
            foreach (var binary in reportActionBinariesSync.Where(x => x.Enabled))
            {
                DO_Binary binaryReportDBSync = await DAO_Binary.GetBinaryByUIDReportDBSync(binary.BinaryUid);
                if (binaryReportDBSync != null && binaryReportDBSync.Enabled)
                {
                    actionBinariesSync.Add(binaryReportDBSync);
                }
            }

            var uniqueActionsBinary = new List<DO_Binary>();
            // When no binary resolved through ReportsDatabase, the result is the sync binaries
            // alone, even if ReportsDatabase has link rows.
            if (actionBinaries.Count == 0)
            {
                uniqueActionsBinary = actionBinariesSync;
            }
            else
            {
                // The merge key is ReportBinaryUid. For example, local links L1 and L2 with sync
                // links L2 and L3 give L1 and L2 from ReportsDatabase plus L3 from SyncDatabase.
                var actionsReportBinaryUids = new HashSet<string>(reportActionBinaries.Select(binary => binary.ReportBinaryUid));

                List<DO_ReportBinary> dualQualityBinaries = reportActionBinariesSync.Where(binary => !actionsReportBinaryUids.Contains(binary.ReportBinaryUid)).ToList();

                foreach (var binary in reportActionBinaries.Concat(dualQualityBinaries).Where(x => x.Enabled).ToList())
                {
                    // Each link's binary is looked up in the ReportsDatabase results first and in
                    // the sync results second; a link whose binary resolved in neither is skipped.
                    DO_Binary binaryDB = actionBinaries.Where(x => x.BinaryUid == binary.BinaryUid).FirstOrDefault();
                    if (binaryDB != null)
                    {
                        uniqueActionsBinary.Add(binaryDB);
                    }
                    else
                    {
                        DO_Binary command = actionBinariesSync.Where(x => x.BinaryUid == binary.BinaryUid).FirstOrDefault();
                        if (command != null)
                            uniqueActionsBinary.Add(command);
                    }

                }


            }
            // This final Enabled filter applies in both branches.
            return uniqueActionsBinary.Where(x => x.Enabled).ToList();

        }
    }
}
