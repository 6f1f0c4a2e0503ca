/*
 * Reads zone rows from the shared GlobalKeys.SyncDatabase connection and deletes them, all through
 * static async queries. GetUserZonesInfo builds a summary for each zone. It fills each VDO_Zone
 * with counts from DAO_Report and DAO_ChecklistPeriodicos, plus a download flag from
 * GetItemWithDocumentForZone. That lookup chains three queries: the templates linked to the zone
 * with a fixed status uid, then the items of those templates, then the items that have a
 * highlighted document. Deletion takes a comma-separated uid string, which SplitUidList parses
 * into bound parameters.
 */
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SmartCheck.Models.DAOs
{
    public class DAO_Zone
    {
        public static async Task<List<VDO_Zone>> GetZonesName()
        {
            var sqlCommad = @"SELECT * FROM DO_Zone ";
            return await GlobalKeys.SyncDatabase.QueryAsync<VDO_Zone>(sqlCommad);
        }

        public static async Task<List<DO_Zone>> GetAllZones()
        {
            var sqlCommad = @"SELECT * FROM DO_Zone ";
            return await GlobalKeys.SyncDatabase.QueryAsync<DO_Zone>(sqlCommad);
        }

        public static async Task<List<DO_Item>> GetItemWithDocumentForZone(string zoneUid)
        {

            var sqlCommad = @"SELECT * FROM DO_TemplateZone ";
            sqlCommad += @"JOIN DO_Template ON (DO_TemplateZone.TemplateUid = DO_Template.TemplateUid) ";
            // The zone uid is bound as a parameter, while the status filter is a literal uid that
            // GetTemplatesUidPeriodicosEnCurso also uses.
            sqlCommad += @"WHERE ZoneUid = ? AND DO_Template.StatusUid= 'DB9DEC25-EB74-EA11-80F9-0050562E716F'";
            // A null query result falls back to an empty list, so the later IN clauses get no uids
            // instead of failing.
            var templatesList = (await GlobalKeys.SyncDatabase.QueryAsync<DO_TemplateZone>(sqlCommad, zoneUid))?.
                Select(x => x.TemplateUid)?.ToList() ?? new List<string>();

            // The uids are inlined rather than bound, so each single quote is doubled; for example
            // a'b becomes 'a''b' and stays inside the SQL literal.
            sqlCommad = @"SELECT ItemUid FROM DO_TemplateItem WHERE TemplateUid IN ('" + string.Join("','", templatesList.Select(x => x?.Replace("'", "''"))) + "')";
            var itemsList = (await GlobalKeys.SyncDatabase.QueryAsync<DO_TemplateItem>(sqlCommad))?.
                Select(x => x.ItemUid).ToList() ?? new List<string>();

            // Only items with a non-null HighlightedDocumentUid are kept, and DISTINCT drops
            // duplicate rows.
            sqlCommad = "SELECT DISTINCT * FROM DO_Item WHERE DO_Item.HighlightedDocumentUid IS NOT NULL AND ItemUid IN ('" + string.Join("','", itemsList.Select(x => x?.Replace("'", "''"))) + "')";
            return await GlobalKeys.SyncDatabase.QueryAsync<DO_Item>(sqlCommad);

        }

        public static async Task<List<VDO_Zone>> GetUserZonesInfo()
        {

            var sqlCommad = @"SELECT * FROM DO_Zone ";
            var ZonasList = await GlobalKeys.SyncDatabase.QueryAsync<VDO_Zone>(sqlCommad);

            // Each zone awaits several lookups one after another, so the total time grows with the
            // number of zones.
            foreach (var zona in ZonasList)
            {
                zona.ChecklistEncurso = await DAO_Report.GetCountReportsEnCursoByZone(zona.ZoneUid);
                zona.ChecklistEnviados = await DAO_Report.GetCountReportsFinishedByZone(zona.ZoneUid);

                var PeriodicosInfo = await DAO_ChecklistPeriodicos.GetCountPeriodicosInfoZone(zona.ZoneUid);
                // Negative counts are clamped to zero. Item2 feeds the expired count and turns the
                // text red when it is above zero, and Item1 feeds the not-started count.
                zona.ChecklistPeriodicosCaducados = PeriodicosInfo.Item2 >= 0 ? PeriodicosInfo.Item2 : 0;
                zona.ChecklistPeriodicosPorComenzar = PeriodicosInfo.Item1 >= 0 ? PeriodicosInfo.Item1 : 0;

                zona.TextColorCaducated = PeriodicosInfo.Item2 > 0 ? Color.Red : Color.Default;

                var listitem = await GetItemWithDocumentForZone(zona.ZoneUid);
                // True when any linked item still has an empty DocumentPath; three items with one
                // blank path give true, and no items give false.
                zona.HasPhotosToDownload = listitem.Any(x => string.IsNullOrEmpty(x.DocumentPath));
            }

            return ZonasList;
        }

        public static Task<List<DO_TemplateZone>> GetTemplatesUidPeriodicosEnCurso(string zoneUid)
        {
            var sqlCommad = @"SELECT * FROM DO_TemplateZone JOIN DO_Template ON (DO_TemplateZone.TemplateUid = DO_Template.TemplateUid) ";
            // Only templates with a non-empty TemplateCron are kept, and the task is returned
            // unawaited for the caller to await.
            sqlCommad += @"WHERE ZoneUid = ? AND TemplateCron IS NOT NULL AND TemplateCron !='' ";
            sqlCommad += @"AND DO_Template.StatusUid='DB9DEC25-EB74-EA11-80F9-0050562E716F'";

            return GlobalKeys.SyncDatabase.QueryAsync<DO_TemplateZone>(sqlCommad, zoneUid);
        }


        public static async Task<VDO_Zone> GetZoneByUID(string zoneUid)
        {
            var sqlCommad = "SELECT * FROM DO_Zone WHERE ZoneUid = ? ";
            var identifierslist = await GlobalKeys.SyncDatabase.QueryAsync<VDO_Zone>(sqlCommad, zoneUid);

            // Returns null when no zone has the uid.
            return identifierslist.FirstOrDefault();
        }

        public async static Task<int> DelZoneByUIDs(string zonesUIDsToRemove)
        {

            var uids = SplitUidList(zonesUIDsToRemove);
            // Adds one ? placeholder per parsed uid, so the input "'a', b" yields IN (?,?) with a
            // and b bound.
            var sqlCommad = "DELETE FROM DO_Zone WHERE ZoneUid IN (" + string.Join(",", uids.Select(_ => "?")) + ")";

            return await GlobalKeys.SyncDatabase.ExecuteScalarAsync<int>(sqlCommad, uids.Cast<object>().ToArray());
        }

        private static List<string> SplitUidList(string uids)
        {
            var result = new List<string>();
            // Null, empty or blank input yields an empty list.
            if (string.IsNullOrWhiteSpace(uids))
                return result;

            foreach (var part in uids.Split(','))
            {
                var value = part.Trim();
                if (value.Length == 0)
                    continue;
                // A value wrapped in matching single or double quotes is unwrapped and its doubled
                // inner quotes are collapsed, so 'o''b' becomes o'b; unquoted values are kept
                // trimmed.
                if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
                {
                    var quote = value[0].ToString();
                    value = value.Substring(1, value.Length - 2).Replace(quote + quote, quote);
                }
                result.Add(value);
            }
            return result;
        }

        public static async Task<VDO_Zone> GetZoneByTemplateUid(string templateUid)
        {
            string sqlCommad = @"SELECT * FROM DO_TemplateZone tz JOIN DO_Zone ON (tz.ZoneUid = DO_Zone.ZoneUid) ";
            sqlCommad += @"WHERE tz.TemplateUid = ?";

            // Returns the first zone linked to the template, or null when none is.
            var identifierslist = await GlobalKeys.SyncDatabase.QueryAsync<VDO_Zone>(sqlCommad, templateUid);

            return identifierslist.FirstOrDefault();
        }
    }
}
