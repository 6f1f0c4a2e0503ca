/*
 * Reads, counts, closes and rebuilds report rows that live in two SQLite stores.
 * GlobalKeys.ReportsDatabase holds the reports written on the device. GlobalKeys.SyncDatabase
 * holds template and option data plus another set of reports. Some methods take the connection as
 * an argument instead. Most methods build a parameterised query and hand back the sqlite-net task
 * for the caller to await. Report status is matched against fixed status values written into the
 * SQL, and UpdateDataFromFinishReport writes the same status value that GetEndedReports and
 * GetEndedReportUids filter on.
 */
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using SmartCheck.Models.VDOs;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SmartCheck.Models.DAOs
{
    public static class DAO_Report
    {
        /// <summary>
        /// Returns the first row whose ReportUid matches through FindWithQueryAsync, or null when
        /// no row matches.
        /// </summary>
        public static Task<DO_Report> GetReportByUid(string reportuid, SQLiteAsyncConnection database)
        {
            string query = $@"SELECT * FROM DO_Report WHERE ReportUid = ?";
            return database.FindWithQueryAsync<DO_Report>(query, reportuid);
        }
        /// <summary>
        /// Filters by template, by expected date and by the zone in Shared.Instance.ZoneSelected,
        /// so a zone must be selected before the call. The date is compared as the exact value
        /// passed in.
        /// </summary>
        public static Task<List<DO_Report>> GetWriteReportsByTemplateUidPeriodic(string templateuid, string expectedDate)
        {
            string query = $@"SELECT * FROM DO_Report WHERE DO_Report.TemplateUid = ? AND DO_Report.ReportExpectedDate=? AND ZoneUid=?";
            return GlobalKeys.ReportsDatabase.QueryAsync<DO_Report>(query, templateuid, expectedDate, Shared.Instance.ZoneSelected.ZoneUid);
        }

        /// <summary>
        /// Builds the header lines of a report. Template header items joined with their items come
        /// from the sync store. Then each line's saved answer is looked up in the reports store by
        /// header item and report. A stored AnswerValue wins. Otherwise a stored option uid is
        /// turned into its option name through DAO_ReportItem.GetOptionName. When there is neither,
        /// the line stays as the join produced it. One lookup runs per header line, one after
        /// another.
        /// </summary>
        public static async Task<List<Report>> GetReportHeaderItems(string templateUid, string reportuid)
        {
            string query = $@"SELECT * FROM DO_TemplateHeaderItem JOIN DO_Item ON (DO_TemplateHeaderItem.ItemUid = DO_Item.ItemUid) WHERE DO_TemplateHeaderItem.TemplateUid =? ";

            List<Report> headers = await GlobalKeys.SyncDatabase.QueryAsync<Report>(query, templateUid);

            foreach (Report item in headers)
            {
                DO_ReportHeaderItem value = await GlobalKeys.ReportsDatabase.FindAsync<DO_ReportHeaderItem>(x => x.TemplateHeaderItemUid == item.TemplateHeaderItemUid && x.ReportUid == reportuid);

                if (value?.AnswerValue != null)
                {
                    item.AnswerValue = value?.AnswerValue;
                }
                else if (value?.QuestionOptionUid != null)
                {
                    VDO_ItemSelectorData  itemOption = await DAO_ReportItem.GetOptionName(value?.QuestionOptionUid);
                    item.AnswerValue = itemOption.QuestionOptionName;
                }
            }
            return headers;
        }
       

        /// <summary>
        /// Counts the zone's reports that have no end date yet, in the reports store only.
        /// </summary>
        public static Task<int> GetCountReportsEnCursoByZone(string zoneUid)
        {
            string query = $@"SELECT Count(*) FROM DO_Report WHERE ZoneUid =?   AND ReportEndDate IS NULL";
            return GlobalKeys.ReportsDatabase.ExecuteScalarAsync<int>(query, zoneUid);
        }

        /// <summary>
        /// IsPeriodic is computed in SQL as 1 when ReportExpectedDate is set and 0 otherwise. Rows
        /// with IsAction set and rows that have an end date are left out. Results come newest start
        /// date first.
        /// </summary>
        public static async Task<List<VDO_Checklist>> GetReportsInCourseByZone(string zoneUID, SQLiteAsyncConnection database)
        {
            string query = $@"SELECT TemplateUid as TemplateUid,
        ReportDescription as TemplateDescription,
        ReportName as TemplateName,
        ReportUid as ReportUid,
        StatusUid as StatusUid,
        ReportStartDate as ReportStartDate,
        CompletedStatus as CompletedStatus,
        ReportExpectedDate as ExpectedDate,
        IsFirstValueActivated as IsFirstValueActivated,
        FirstValue as FirstValue,
        ReportExpectedDate IS NOT NULL as IsPeriodic FROM DO_Report WHERE DO_Report.ZoneUid= ? AND DO_Report.ReportEndDate IS NULL AND DO_Report.IsAction = 0 ORDER BY DO_Report.ReportStartDate DESC";

            return await database.QueryAsync<VDO_Checklist>(query, zoneUID);
        }

        /// <summary>
        /// Matches the argument against TemplateUid and returns the first row, or null. Unlike in
        /// GetReportsInCourseByZone, IsPeriodic here is mapped straight from the expected date
        /// column.
        /// </summary>
        public static async Task<VDO_Checklist> GetChecklistByReportUid(string templateUid, SQLiteAsyncConnection database)
        {
            string query = $@"SELECT TemplateUid as TemplateUid,
        ReportDescription as TemplateDescription,
        ReportName as TemplateName,
        ReportUid as ReportUid,
        StatusUid as StatusUid,
        ReportStartDate as ReportStartDate,
        CompletedStatus as CompletedStatus,
        ReportExpectedDate as ExpectedDate,
        IsFirstValueActivated as IsFirstValueActivated,
        FirstValue as FirstValue,
        ReportExpectedDate as IsPeriodic FROM DO_Report WHERE DO_Report.TemplateUid= ? ";

            return (await database.QueryAsync<VDO_Checklist>(query, templateUid)).FirstOrDefault();
        }

        /// <summary>
        /// Runs the same count against both stores and adds the results. For example, 3 finished
        /// reports in the sync store and 2 in the reports store give 5.
        /// </summary>
        public static async Task<int> GetCountReportsFinishedByZone(string zoneUID)
        {
            string query = $@"SELECT count(ReportUid) FROM DO_Report WHERE ReportEndDate IS NOT NULL   AND ZoneUid=?";
            int countReportsFinishedRead = await GlobalKeys.SyncDatabase.ExecuteScalarAsync<int>(query, zoneUID);
            int countReportsFinishedWrite = await GlobalKeys.ReportsDatabase.ExecuteScalarAsync<int>(query, zoneUID);

            return countReportsFinishedRead + countReportsFinishedWrite;
        }
        /// <summary>
        /// A report counts as ended only when it has both an end date and the status value that
        /// UpdateDataFromFinishReport writes.
        /// </summary>
        public static Task<List<DO_Report>> GetEndedReports()
        {
            string query = $@"SELECT * FROM DO_Report WHERE DO_Report.ReportEndDate IS NOT NULL   AND DO_Report.StatusUid='209104F5-FB85-EA11-80F9-0050562E716F'";

            return GlobalKeys.ReportsDatabase.QueryAsync<DO_Report>(query);
        }

        /// <summary>
        /// Returns every report in the reports store that has this one fixed status, whatever its
        /// end date.
        /// </summary>
        public static Task<List<DO_Report>> GetEnCursoPendingReports()
        {
            string query = $@"SELECT * FROM DO_Report WHERE DO_Report.StatusUid='93BAEF72-93D9-EB11-80FB-0050562E716F'";

            return GlobalKeys.ReportsDatabase.QueryAsync<DO_Report>(query);
        }
        /// <summary>
        /// Needs both the fixed status and IsAction = 1. The same status value is required of
        /// templates in DAO_Template.GetChecklistByTemplateUid.
        /// </summary>
        public static Task<List<DO_Report>> GetActivoPendingReports()
        {
            string query = $@"SELECT * FROM DO_Report WHERE DO_Report.StatusUid='DB9DEC25-EB74-EA11-80F9-0050562E716F' AND DO_Report.IsAction= 1 ";

            return GlobalKeys.ReportsDatabase.QueryAsync<DO_Report>(query);
        }

        /// <summary>
        /// Sets the fixed ended status and stamps ReportEndDate with the current UTC time. The
        /// result is the number of rows changed, which is 0 when no report has that uid.
        /// </summary>
        public static async Task<int> UpdateDataFromFinishReport(string reportUid)
        {
            string query = $@"UPDATE DO_Report SET StatusUid = '209104F5-FB85-EA11-80F9-0050562E716F', " +
                    $@"{nameof(DO_Report.ReportEndDate)} = ? " +
                    $@"WHERE ReportUid = ? ";

            return await GlobalKeys.ReportsDatabase.ExecuteAsync(query, DateTime.UtcNow, reportUid);
        }

        /// <summary>
        /// Counts every report of the template in the reports store, whatever its status or end
        /// date, and returns true only when that count is 0.
        /// </summary>
        public static async Task<Boolean> CheckIfTemplateHasReportInCourse(string templateUID)
        {
            string query = $@"SELECT COUNT (ReportUid) FROM DO_Report WHERE TemplateUid = ? ";
            int count = await GlobalKeys.ReportsDatabase.ExecuteScalarAsync<int>(query, templateUID);
            return count == 0;
        }

        /// <summary>
        /// group_concat joins the matching uids from the sync store into one comma-separated
        /// string, for example "a,b,c". With no match SQLite yields NULL, so the result is null.
        /// </summary>
        public static async Task<string> GetEndedReportUids()
        {
            string query = $@"SELECT group_concat(ReportUid) FROM DO_Report WHERE StatusUid = '209104F5-FB85-EA11-80F9-0050562E716F'";
            var count = await GlobalKeys.SyncDatabase.ExecuteScalarAsync<string>(query);
            return count;
        }

        /// <summary>
        /// Rebuilds DO_Report with the schema from the current DO_Report mapping. Rows are read
        /// into memory first, because dropping the table discards them. The table is then
        /// recreated, and each row is reinserted with FirstValue cleared and IsFirstValueActivated
        /// and IsAction set to false. Nothing happens when the table does not exist yet.
        /// </summary>
        public static async Task MigrateReport(SQLiteAsyncConnection database)
        {
            bool checkTableExist = await DAO_StandardQuery.CheckTableExist(nameof(DO_Report), database);
            if (checkTableExist)
            {
                var reports = await database.Table<DO_Report>().ToListAsync();
                await database.DropTableAsync<DO_Report>();
                await database.CreateTableAsync<DO_Report>();

                foreach (var report in reports)
                {
                    report.FirstValue = null;
                    report.IsFirstValueActivated = false;
                    report.IsAction = false;
                    await database.InsertAsync(report);
                }
            }
        }
    }
}
