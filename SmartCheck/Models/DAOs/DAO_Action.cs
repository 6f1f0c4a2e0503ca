/*
 * Reads action records, which are DO_Report rows flagged IsAction, from two SQLite connections
 * held in GlobalKeys: ReportsDatabase and SyncDatabase. Most lookups try ReportsDatabase first and
 * fall back to SyncDatabase. Once a report row is found, they pass it with the connection it came
 * from to GetReportItemsAction. That method loads the report's enabled action items from the same
 * connection, and MapReportItemToVDOAction copies each item's answer into the VDO_Action field
 * chosen by its TemplateItemUid. The list method merges both databases by ReportUid, and the
 * ReportsDatabase row wins when both hold one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SmartCheck.Common;
using SmartCheck.Models.VDOs;
using SmartCheck.Models.DOs;
using SQLite;

namespace SmartCheck.Models.DAOs
{
    public class DAO_Action
    {
        #region Constructor

        public DAO_Action() { }

        #endregion

        #region Actions Reports

        /// <summary>
        /// Returns every enabled action from both databases, each filled with its items, newest
        /// CreatedAt first. For example, if ReportsDatabase holds A and B and SyncDatabase holds B
        /// and C, the merge keeps A and B from ReportsDatabase plus C from SyncDatabase, then drops
        /// any whose Enabled is false.
        /// </summary>
        public static async Task<List<VDO_Action>> GetAllActionsAux()
        {
            try
            {
                string queryGetAllActionsReports = @"SELECT  TemplateUid as TemplateUid,        ReportUid as ReportUid,     CreatedAt as CreatedAt,    Enabled as Enabled FROM DO_Report WHERE DO_Report.IsAction = 1  ORDER BY DO_Report.CreatedAt DESC   ";
                List<VDO_Action> actionReports = await GlobalKeys.ReportsDatabase.QueryAsync<VDO_Action>(queryGetAllActionsReports);
                List<VDO_Action> syncReports = await GlobalKeys.SyncDatabase.QueryAsync<VDO_Action>(queryGetAllActionsReports);

                var uniqueSync = new List<VDO_Action>();
                // With no local action reports the sync rows are used as they stand; the Enabled
                // filter in the loop below still removes disabled ones.
                if (actionReports.Count == 0)
                {
                    uniqueSync = syncReports;
                }
                else
                {
                    // A HashSet of local ReportUids gives constant-time lookups when picking the
                    // sync rows that have no local counterpart.
                    var reportsReportUids = new HashSet<string>(actionReports.Select(report => report.ReportUid));

                    List<VDO_Action> diffReports = syncReports.Where(report => !reportsReportUids.Contains(report.ReportUid)).ToList();
                    uniqueSync = actionReports.Concat(diffReports).Where(x => x.Enabled).ToList();
                }

                var listAction = new List<VDO_Action>();
                foreach (var report in uniqueSync.Where(x => x.Enabled))
                {
                    VDO_Action action = new VDO_Action();
                    // Items are read from the database that holds the report: a row with this
                    // ReportUid in ReportsDatabase sends the item lookup there, otherwise it goes
                    // to SyncDatabase.
                    if (await DAO_Action.GetActionByUidWB(report.ReportUid) != null)
                    {
                        action = await DAO_Action.GetReportItemsAction(report, GlobalKeys.ReportsDatabase);
                    }
                    else
                    {
                        action = await DAO_Action.GetReportItemsAction(report, GlobalKeys.SyncDatabase);
                    }
                    listAction.Add(action);
                }

                // Putting local rows before sync rows breaks the SQL ORDER BY, so the combined
                // list is sorted again by CreatedAt descending.
                return listAction.OrderByDescending(x => x.CreatedAt).ToList();
            }
            catch (Exception ex)
            {
                // Failures are only written to the console, so callers receive null instead of an
                // exception and must check for it.
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Looks up a report row by ReportUid in ReportsDatabase only, without the IsAction or
        /// Enabled filters and without loading items, and returns null when no row matches.
        /// GetAllActionsAux uses it only to choose which connection to read items from.
        /// </summary>
        public async static Task<VDO_Action> GetActionByUidWB(string reportUid)
        {
            string queryActionWB = @"SELECT  TemplateUid as TemplateUid,        ReportUid as ReportUid,     CreatedAt as CreatedAt,    Enabled as Enabled FROM DO_Report WHERE DO_Report.ReportUid = ?  ";
            
            VDO_Action actionWb = await GlobalKeys.ReportsDatabase.QueryAsync<VDO_Action>(queryActionWB, reportUid).ContinueWith(a => a.Result.FirstOrDefault());

            return actionWb;
        }

        /// <summary>
        /// Returns the report with this ReportUid with its action items mapped in. It reads from
        /// ReportsDatabase when the row exists there and from SyncDatabase otherwise, and returns
        /// null when neither has it. The row is not filtered by IsAction or Enabled.
        /// </summary>
        public async static Task<VDO_Action> GetActionByUid(string reportUid)
        {
            string query = @"SELECT  TemplateUid as TemplateUid,        ReportUid as ReportUid,     CreatedAt as CreatedAt,    Enabled as Enabled FROM DO_Report WHERE DO_Report.ReportUid = ?  ";

            VDO_Action action = await GlobalKeys.ReportsDatabase.QueryAsync<VDO_Action>(query, reportUid).ContinueWith(a => a.Result.FirstOrDefault());
            if (action != null)
            {
                return await DAO_Action.GetReportItemsAction(action, GlobalKeys.ReportsDatabase);
            }
            else
            {
                action = await GlobalKeys.SyncDatabase.QueryAsync<VDO_Action>(query, reportUid).ContinueWith(a => a.Result.FirstOrDefault());
                return await DAO_Action.GetReportItemsAction(action, GlobalKeys.SyncDatabase);
            }
        }

        /// <summary>
        /// Returns the enabled action rows with this ReportUid from ReportsDatabase if at least one
        /// exists there, otherwise from SyncDatabase. Rows are never merged across the two
        /// databases, and the list is empty when neither matches.
        /// </summary>
        public async static Task<List<DO_Report>> GetActionsByReportUid(string reportUid)
        {
            string queryActionByReportUid = @"SELECT  * FROM DO_Report WHERE DO_Report.ReportUid = ? AND DO_Report.IsAction = 1 AND DO_Report.Enabled = 1 ";
            // FindWithQueryAsync serves only as an existence check, so a hit runs the same query a
            // second time to get the full list.
            if (await GlobalKeys.ReportsDatabase.FindWithQueryAsync<DO_Report>(queryActionByReportUid, reportUid) != null)
            {
                return await GlobalKeys.ReportsDatabase.QueryAsync<DO_Report>(queryActionByReportUid, reportUid);
            }
            else
            {
                return await GlobalKeys.SyncDatabase.QueryAsync<DO_Report>(queryActionByReportUid, reportUid);
            }
        }

		/// <summary>
		/// Single-row form of GetActionsByReportUid, with the same filters and the same database
		/// precedence; it returns null when neither database has a match.
		/// </summary>
		public async static Task<DO_Report> GetReportActionByUid(string reportUid)
        {
			string queryActionByReportUid = @"SELECT  * FROM DO_Report WHERE DO_Report.ReportUid = ? AND DO_Report.IsAction = 1 AND DO_Report.Enabled = 1 ";
			if (await GlobalKeys.ReportsDatabase.FindWithQueryAsync<DO_Report>(queryActionByReportUid, reportUid) != null)
			{
				return await GlobalKeys.ReportsDatabase.FindWithQueryAsync<DO_Report>(queryActionByReportUid, reportUid);
			}
			else
			{
				return await GlobalKeys.SyncDatabase.FindWithQueryAsync<DO_Report>(queryActionByReportUid, reportUid);
			}
		}

        /// <summary>
        /// Resolves an action from one of its report items. It finds the enabled item in
        /// ReportsDatabase or else SyncDatabase, then loads the report whose ReportUid equals the
        /// item's ActionUid and maps that report's items. Returns null when the item or the report
        /// is missing, or when the report is disabled.
        /// </summary>
        public async static Task<VDO_Action> GetActionByReportItemUid(string reportItemUid)
        {
            string queryReportItem = @"SELECT * FROM DO_ReportItem WHERE DO_ReportItem.ReportItemUid = ? AND DO_ReportItem.Enabled = 1 ";
            DO_ReportItem reportItem = await GlobalKeys.ReportsDatabase.QueryAsync<DO_ReportItem>(queryReportItem, reportItemUid).ContinueWith(a => a.Result.FirstOrDefault());
            if (reportItem == null)
            {
                reportItem = await GlobalKeys.SyncDatabase.QueryAsync<DO_ReportItem>(queryReportItem, reportItemUid).ContinueWith(a => a.Result.FirstOrDefault());
            }


            if (reportItem != null)
            {
                string queryActionByActionUid = @"SELECT  TemplateUid as TemplateUid,        ReportUid as ReportUid,        Enabled as Enabled FROM DO_Report WHERE DO_Report.ReportUid = ?  ";
                VDO_Action action = await GlobalKeys.ReportsDatabase.FindWithQueryAsync<VDO_Action>(queryActionByActionUid, reportItem.ActionUid);
                // A disabled row in ReportsDatabase ends the search with null; SyncDatabase is
                // consulted only when ReportsDatabase has no row at all.
                if (action != null)
                {
                    if (action.Enabled)
                    {
                        return await DAO_Action.GetReportItemsAction(action, GlobalKeys.ReportsDatabase);
                    }
                }
                else
                {
                    action = await GlobalKeys.SyncDatabase.FindWithQueryAsync<VDO_Action>(queryActionByActionUid, reportItem.ActionUid);
                    if (action != null && action.Enabled)
                    {
                        return await DAO_Action.GetReportItemsAction(action, GlobalKeys.SyncDatabase);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Mutates and returns the same VDO_Action instance. Each enabled action item of its
        /// ReportUid on the given connection is applied in query order, so when two items share a
        /// TemplateItemUid the later one wins. A null action yields null, which lets callers pass a
        /// failed lookup straight through.
        /// </summary>
        private async static Task<VDO_Action> GetReportItemsAction(VDO_Action action, SQLiteAsyncConnection database)
        {
            if (action != null)
            {

                List<DO_ReportItem> actionItems = await GetActionsItems(action.ReportUid, database);

                foreach (var item in actionItems)
                {
                    action = MapReportItemToVDOAction(action, item);
                }

                return action;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Matches ActionUid against DO_ReportItem.ReportUid and returns the enabled rows flagged
        /// IsAction on the supplied connection, or an empty list.
        /// </summary>
        public async static Task<List<DO_ReportItem>> GetActionsItems(string ActionUid, SQLiteAsyncConnection database)
        {
            List<DO_ReportItem> actionItems = new List<DO_ReportItem>();
            string queryActionItems = @"SELECT * FROM DO_ReportItem WHERE DO_ReportItem.IsAction = 1 AND DO_ReportItem.ReportUid = ?  AND DO_ReportItem.Enabled = 1  ";
            actionItems = await database.QueryAsync<DO_ReportItem>(queryActionItems, ActionUid);
            return actionItems;
        }

        /// <summary>
        /// Copies item.AnswerValue into the one VDO_Action field selected by item.TemplateItemUid,
        /// using an exact, case-sensitive string match against the fixed uids below. An item with
        /// any other uid leaves the action unchanged.
        /// </summary>
        private static VDO_Action MapReportItemToVDOAction(VDO_Action action, DO_ReportItem item)
        {
            switch (item.TemplateItemUid)
            {
                case "CC79E7F2-A3E4-4597-AE15-A0CB32ECBC10":
                    action.ActionName = item.AnswerValue;
                    break;
                case "DB2FD5DF-2F66-4F04-92B1-171D5BCA44DC":
                    action.ActionDescription = item.AnswerValue;
                    break;
                case "C02244EF-1FA8-4C5A-A53D-E82EE8B5C9D3":
                    // A null or empty answer sets the date to null instead of parsing it.
                    if (item.AnswerValue != null && !string.IsNullOrEmpty(item.AnswerValue) && !(item.AnswerValue == ""))
                    {
                        // When TryParse fails its out value is default(DateTime), which is
                        // DateTime.MinValue, and that value is stored; so unparsable text yields
                        // MinValue while empty text yields null.
                        DateTime.TryParse(item.AnswerValue, out DateTime actionEstimateDate);
                        action.ActionEstimatedDate = actionEstimateDate;
                    }
                    else
                    {
                        action.ActionEstimatedDate = null;
                    }
                    break;
                case "45BD6B96-FF85-4A9B-9C8A-92EAB8C8986A":
                    // Same rule as the estimated date: empty gives null, and unparsable text gives
                    // DateTime.MinValue.
                    if (item.AnswerValue != null && !string.IsNullOrEmpty(item.AnswerValue) && !(item.AnswerValue == ""))
                    {
                        DateTime.TryParse(item.AnswerValue, out DateTime actionExecuteDate);
                        action.ActionExecutionDate = actionExecuteDate;
                    }
                    else
                    {
                        action.ActionExecutionDate = null;
                    }
                    break;
                case "9544A27D-DCE2-4B80-82B6-624E042F5667":
                    action.ActionExecutor = item.AnswerValue;
                    break;
                case "D6A6312A-D0AB-43AE-AFDB-817EA179ABBA":
                    action.ActionResponsible = item.AnswerValue;
                    break;
                case "D44BAA48-BC5E-49B2-801C-5803733AE1BF":
                    action.State = item.AnswerValue;
                    break;
            }
            return action;
        }

        /// <summary>
        /// Counts enabled action rows in ReportsDatabase only; rows that exist only in SyncDatabase
        /// are not included.
        /// </summary>
        public static Task<int> GetActionCount(string actionuid)
        {
            string queryCountActionReports = $"SELECT COUNT(*) FROM DO_Report WHERE IsAction = true AND DO_Report.Enabled = 1 ";
            return GlobalKeys.ReportsDatabase.ExecuteScalarAsync<int>(queryCountActionReports);
        }


        #endregion
    }
}
