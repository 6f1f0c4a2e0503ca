/*
 * Returns every header answer row saved for one report, from the connection the caller passes.
 */
using SmartCheck.Models.DOs;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SmartCheck.Models.DAOs
{
    public class DAO_ReportHeaderItem
    {
        public static Task<List<DO_ReportHeaderItem>> GetReportHeaderItems(string reportUid, SQLiteAsyncConnection database)
        {
            string query = $@"SELECT * FROM DO_ReportHeaderItem WHERE ReportUid = ? ";
            return database.QueryAsync<DO_ReportHeaderItem>(query, reportUid);
        }
    }
}
