/*
 * Reads report item rows, a single item comment and option names, and rebuilds the DO_ReportItem
 * table. Report items come from GlobalKeys.ReportsDatabase or from a passed connection. Option
 * names come from GlobalKeys.SyncDatabase. GetOptionName is what DAO_Report.GetReportHeaderItems
 * uses to turn a saved option uid into text.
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
    public class DAO_ReportItem
    {
        /// <summary>
        /// Returns the sqlite-net task directly, so the caller awaits it.
        /// </summary>
        public static Task<List<DO_ReportItem>> GetReportItems(string reportUid, SQLiteAsyncConnection database)
        {
            string query = $@"SELECT * FROM DO_ReportItem WHERE ReportUid = ? ";
            return database.QueryAsync<DO_ReportItem>(query, reportUid);
        }

        /// <summary>
        /// Runs the same query as GetReportItems, but awaits inside the method instead of returning
        /// the task.
        /// </summary>
        public static async Task<List<DO_ReportItem>> GetReportItemsAux(string reportUid, SQLiteAsyncConnection database)
        {
            string query = $@"SELECT * FROM DO_ReportItem WHERE ReportUid = ? ";
            return await database.QueryAsync<DO_ReportItem>(query, reportUid);
        }
        public static async Task<DO_ReportItem> GetReportItemByUID(string reportItemUID)
        {
            string query = $@"SELECT * FROM DO_ReportItem WHERE DO_ReportItem.ReportItemUid = ? ";
            return (await GlobalKeys.ReportsDatabase.QueryAsync<DO_ReportItem>(query, reportItemUID)).FirstOrDefault();
        }
        /// <summary>
        /// Blocks on the query through Result instead of awaiting. It returns the first item for
        /// that template item and report, or null.
        /// </summary>
        public static DO_ReportItem GetReportItemByTemplateItemUid(string templateItemUID, string reportUid)
        {
            string query = $@"SELECT * FROM DO_ReportItem WHERE DO_ReportItem.TemplateItemUid = ? AND DO_ReportItem.ReportUid = ?";
            return GlobalKeys.ReportsDatabase.QueryAsync<DO_ReportItem>(query, templateItemUID, reportUid).Result.FirstOrDefault();
        }
        /// <summary>
        /// Only ReportItemComment is selected, so the other properties of the returned object keep
        /// their default values. Returns null when no row matches.
        /// </summary>
        public static Task<DO_ReportItem> GetReportItemComment(string reportItemUid)
        {
            string query = $@"SELECT DO_ReportItem.ReportItemComment FROM DO_ReportItem WHERE DO_ReportItem.ReportItemUid = ?";
            return GlobalKeys.ReportsDatabase.FindWithQueryAsync<DO_ReportItem>(query, reportItemUid);
        }
        /// <summary>
        /// The join keeps only options that belong to a question group. Returns the first matching
        /// row from the sync store, or null.
        /// </summary>
        public static async Task<VDO_ItemSelectorData> GetOptionName(string questionOptionUid)
        {
            string query = $@"SELECT * FROM DO_QuestionOption JOIN DO_QuestionGroupOption 
      ON DO_QuestionOption.QuestionOptionUid=DO_QuestionGroupOption.QuestionOptionUid WHERE DO_QuestionGroupOption.QuestionOptionUid = ?";
            var itemOptions = (await GlobalKeys.SyncDatabase.QueryAsync<VDO_ItemSelectorData>(query, questionOptionUid)).FirstOrDefault();
            return itemOptions;
        }

        /// <summary>
        /// Follows the same rebuild pattern as DAO_Report.MigrateReport. Rows are read before the
        /// drop, then reinserted with IsAction false and ActionUid cleared.
        /// </summary>
        public static async Task MigrateReportItems(SQLiteAsyncConnection database)
        {
            var checkTableExist = await DAO_StandardQuery.CheckTableExist(nameof(DO_ReportItem), database);
            if (checkTableExist)
            {
                var reportItems = await database.Table<DO_ReportItem>().ToListAsync();
                await database.DropTableAsync<DO_ReportItem>();
                await database.CreateTableAsync<DO_ReportItem>();

                foreach (var item in reportItems)
                {
                    item.IsAction = false;
                    item.ActionUid = null;
                    await database.InsertAsync(item);
                }
            }
        }
    }
}
