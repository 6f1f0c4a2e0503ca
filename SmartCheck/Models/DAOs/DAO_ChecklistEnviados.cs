/*
 * Supplies lists of finished reports for a zone, plus report and template header data, from
 * SyncDatabase and ReportsDatabase. Finished reports are read separately from each connection. The
 * constant IsSendedReport column, 1 for SyncDatabase and 0 for ReportsDatabase, records which
 * connection a row came from. Report header reads try SyncDatabase first.
 */
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SmartCheck.Models.DAOs {
    public class DAO_ChecklistEnviados {
        /// <summary>
        /// Falls back to ReportsDatabase only when SyncDatabase has no header rows for the report;
        /// the two results are never merged.
        /// </summary>
        public static async Task<List<DO_ReportHeaderItem>> GetReportHeader(string reportUid) {
            var query = "SELECT * FROM DO_ReportHeaderItem WHERE ReportUid =?";
            var headers = await GlobalKeys.SyncDatabase.QueryAsync<DO_ReportHeaderItem>(query, reportUid);
            if (headers.Count == 0) {
                headers = await GlobalKeys.ReportsDatabase.QueryAsync<DO_ReportHeaderItem>(query, reportUid);
            } 
            return headers;
        }

        public static Task<List<VDOs.VDO_ChecklistEnded>> GetEnviadosSyncDBList(string zoneUid) {
            // The cutoff is local midnight at the start of the day fifteen days back. A report
            // ended at 00:01 fifteen days ago is included, and one ended at 23:00 sixteen days ago
            // is excluded.
            var fecha = DateTime.Now.AddDays(-15);
            var fecha2 = new DateTime(fecha.Year,fecha.Month,fecha.Day,0,0,0).ToString("u");
            string query = " SELECT ReportUid as ReportUid, " +
                                            "TemplateUid as TemplateUid, " +
                                            "ReportName as TemplateName, " +
                                            "ReportDescription as TemplateDescription, " +
                                            "ReportEndDate as ReportEndDate, " +
                                            "1 as IsSendedReport " +
                                            "FROM DO_Report WHERE DO_Report.ZoneUid  =? " +
                                            "AND ReportEndDate IS NOT NULL AND Datetime(ReportEndDate) >= Datetime(?) ORDER BY DO_Report.ReportEndDate DESC";

            return GlobalKeys.SyncDatabase.QueryAsync<VDOs.VDO_ChecklistEnded>(query, zoneUid, fecha2);
        }

        /// <summary>
        /// Has no date window, so every ended report of the zone in ReportsDatabase is listed,
        /// newest end date first.
        /// </summary>
        public static async Task<List<VDOs.VDO_ChecklistEnded>> GetToSendFinalizadosReportDBList(string zoneUid) {

            string query = "SELECT ReportUid as ReportUid, " +
                                            "TemplateUid as TemplateUid, " +
                                            "ReportName as TemplateName, " +
                                            "ReportDescription as TemplateDescription, " +
                                            "ReportEndDate as ReportEndDate, " +
                                            "0 as IsSendedReport " +
                                            "FROM DO_Report WHERE DO_Report.ZoneUid  =? " +
                                            "AND ReportEndDate IS NOT NULL ORDER BY DO_Report.ReportEndDate DESC";

            return await GlobalKeys.ReportsDatabase.QueryAsync<VDOs.VDO_ChecklistEnded>(query, zoneUid);
        }
        public static async Task<List<Report>> GetTemplateHeader(string TemplateUid) {
            // Maps each template header item identifier, together with its item name, onto Report.
            string query = "SELECT DO_TemplateHeaderItem.TemplateHeaderItemUid, DO_Item.ItemName FROM DO_TemplateHeaderItem JOIN DO_Item ON (DO_TemplateHeaderItem.ItemUid = DO_Item.ItemUid) WHERE TemplateUid =? ";
            return await GlobalKeys.SyncDatabase.QueryAsync<Report>(query, TemplateUid);
        }
    }
}
