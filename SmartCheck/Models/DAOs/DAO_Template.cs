/*
 * Reads templates, their items, header items, zones and documents from GlobalKeys.SyncDatabase.
 * GetFirstValueTemplate reads report items from that store too. Body and header item lists come
 * back in the same ItemWithTemplateItemUid shape. Column aliases in the SQL match its property
 * names so that sqlite-net can fill them. Single-row lookups take the first row of a query and
 * return null when there is none. Some queries filter on fixed status or item style values written
 * into the SQL.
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
    public class DAO_Template
    {
        public static async Task<DO_Template> GetTemplateByUID(string templateUid)
        {
            string query = $@"SELECT * FROM DO_Template WHERE DO_Template.TemplateUid = ?";
            DO_Template template = (await GlobalKeys.SyncDatabase.QueryAsync<DO_Template>(query, templateUid)).FirstOrDefault();
            return template;
        }
        /// <summary>
        /// Needs the template to be linked to at least one zone and to carry the fixed status also
        /// used by DAO_Report.GetActivoPendingReports. Otherwise it returns null.
        /// </summary>
        public static async Task<VDO_Checklist> GetChecklistByTemplateUid(string templateUid)
        {
            string query = $@"SELECT * FROM DO_TemplateZone tz JOIN DO_Template t ON (tz.TemplateUid = t.TemplateUid) WHERE tz.TemplateUid =? AND t.StatusUid= 'DB9DEC25-EB74-EA11-80F9-0050562E716F'";
            VDO_Checklist checklist = (await GlobalKeys.SyncDatabase.QueryAsync<VDO_Checklist>(query, templateUid)).FirstOrDefault();
            return checklist;
        }
        /// <summary>
        /// TemplateHeaderItemUid is aliased to TemplateItemUid, and the mandatory flag to
        /// MandatoryData, so header lines fill the same class as body lines. The LEFT JOIN keeps
        /// items that have no unit, with UnitName null. Rows follow the header order.
        /// </summary>
        public static Task<List<ItemWithTemplateItemUid>> GetTemplateHeaderItems(string templateUid)
        {
            string query = $@"SELECT DO_Item.*,   ti.TemplateHeaderItemUid as TemplateItemUid,    ti.TemplateHeaderItemMandatory as MandatoryData,    ti.IsConditional,   ti.ConditionalParentUID,   ti.ConditionalParentValue,   DO_Unit.UnitName  FROM (       SELECT *        FROM DO_TemplateHeaderItem       WHERE TemplateUid = ? ) ti   INNER JOIN DO_Item on ti.ItemUid = DO_Item.ItemUid   LEFT JOIN DO_Unit ON DO_Item.UnitUid= DO_Unit.UnitUid ORDER BY ti.TemplateHeaderItemOrder";
            return GlobalKeys.SyncDatabase.QueryAsync<ItemWithTemplateItemUid>(query, templateUid);
        }

        /// <summary>
        /// Takes the template item with order 1 and joins the report items that answer it. Returns
        /// the first joined row, or null when that item has no report item in the sync store.
        /// </summary>
        public static async Task<DO_ReportItem> GetFirstValueTemplate(string templateUid)
        {
            string query = $@"SELECT ri.* FROM DO_TemplateItem ti 
  JOIN DO_ReportItem ri ON ri.TemplateItemUid = ti.TemplateItemUid WHERE ti.TemplateUid = ? AND ti.TemplateItemOrder = 1";
            DO_ReportItem firstValueItem = (await GlobalKeys.SyncDatabase.QueryAsync<DO_ReportItem>(query, templateUid)).FirstOrDefault();
            return firstValueItem; 

        }
        /// <summary>
        /// Has the same shape as GetTemplateHeaderItems, but reads body template items and orders
        /// them by TemplateItemOrder.
        /// </summary>
        public static Task<List<ItemWithTemplateItemUid>> GetTemplateItems(string templateUid)
        {
            string query = $@"SELECT DO_Item.*,   ti.TemplateItemUid,   ti.TemplateItemMandatory as MandatoryData,   ti.IsConditional,   ti.ConditionalParentUID,   ti.ConditionalParentValue,   DO_Unit.UnitName  FROM (       SELECT *        FROM DO_TemplateItem       WHERE TemplateUid = ? ) ti   INNER JOIN DO_Item on ti.ItemUid = DO_Item.ItemUid   LEFT JOIN DO_Unit ON DO_Item.UnitUid= DO_Unit.UnitUid ORDER BY ti.TemplateItemOrder";
            return GlobalKeys.SyncDatabase.QueryAsync<ItemWithTemplateItemUid>(query, templateUid);
        }

        /// <summary>
        /// Only items that have a parent template item count. The conditional columns are not
        /// selected, so those properties stay at their defaults. Returns the lowest-ordered such
        /// item, or null.
        /// </summary>
        public static async Task<ItemWithTemplateItemUid> GetFirstTemplateItem(string templateUid)
        {
            string query = $@"SELECT DO_Item.*,   ti.TemplateItemUid,   ti.TemplateItemMandatory as MandatoryData,   DO_Unit.UnitName  FROM (       SELECT *        FROM DO_TemplateItem       WHERE TemplateUid = ? ) ti   INNER JOIN DO_Item on ti.ItemUid = DO_Item.ItemUid   LEFT JOIN DO_Unit ON DO_Item.UnitUid= DO_Unit.UnitUid  WHERE ti.TemplateItemParentUid IS NOT NULL ORDER BY ti.TemplateItemOrder";
            return (await GlobalKeys.SyncDatabase.QueryAsync<ItemWithTemplateItemUid>(query, templateUid)).FirstOrDefault();
        }

        public static Task<List<DO_Template>> GetTemplateByZoneUid(string zoneuid)
        {
            string query = $@"SELECT * FROM DO_TemplateZone JOIN DO_Template ON (DO_TemplateZone.TemplateUid = DO_Template.TemplateUid) WHERE ZoneUid =?";

            return GlobalKeys.SyncDatabase.QueryAsync<DO_Template>(query, zoneuid);
        }
        /// <summary>
        /// Counts link rows in DO_TemplateZone for the zone, not the templates themselves.
        /// </summary>
        public static Task<int> GetCountTemplateByZoneUid(string zoneuid)
        {
            string query = $@"SELECT count(TemplateUid) FROM DO_TemplateZone WHERE ZoneUid =?";

            return GlobalKeys.SyncDatabase.ExecuteScalarAsync<int>(query, zoneuid);
        }

        /// <summary>
        /// The inner joins need a zone link. When several zones are linked, only the zone name from
        /// the first row is returned.
        /// </summary>
        public static async Task<TemplateZoneNames> GetTemplateNameByTemplateUid(string templateUid)
        {
            string query = $@"SELECT   t.TemplateName , z.ZoneName FROM DO_Zone z INNER JOIN DO_TemplateZone tz ON (tz.ZoneUid = z.ZoneUid) INNER JOIN DO_Template t ON (tz.TemplateUid = t.TemplateUid) WHERE t.TemplateUid= ?";
            TemplateZoneNames template = (await GlobalKeys.SyncDatabase.QueryAsync<TemplateZoneNames>(query, templateUid)).FirstOrDefault();
            return template;
        }

        public static async Task<List<DO_Item>> GetItemWithDocument()
        {
            string query = $@"SELECT DISTINCT * FROM DO_Item WHERE DO_Item.HighlightedDocumentUid IS NOT NULL";
            var itemWithDocumentList = await GlobalKeys.SyncDatabase.QueryAsync<DO_Item>(query);
            return itemWithDocumentList;
        }

        /// <summary>
        /// Collects the template's item uids, then builds one placeholder per uid. For example,
        /// three items give "IN (?,?,?)" with three bound values. The uids are cast to an object
        /// array so each one binds to its own placeholder, instead of the whole list binding as one
        /// value.
        /// </summary>
        public static async Task<List<DO_Item>> GetItemWithDocumentForTemplate(string templateUID)
        {
            List<string> itemUidsForDocuments = new List<string>();
            //Get items for the template
            string templateItemsQuery = $@"SELECT ItemUid FROM DO_TemplateItem WHERE TemplateUid = ?";
            List<DO_TemplateItem> templateItems = await GlobalKeys.SyncDatabase.QueryAsync<DO_TemplateItem>(templateItemsQuery, templateUID);
            itemUidsForDocuments = templateItems?.Select(x => x.ItemUid)?.ToList() ?? new List<string>() ;
            // With no template items, an empty string is added so the statement still has one
            // placeholder and one bound value.
            if (itemUidsForDocuments.Count == 0)
            {
                itemUidsForDocuments.Add(string.Empty);
            }

             string query = $@"SELECT DISTINCT * FROM DO_Item WHERE DO_Item.HighlightedDocumentUid IS NOT NULL AND ItemUid IN ({string.Join(",", itemUidsForDocuments.Select(x => "?"))})";
            var itemWithDocumentList = await GlobalKeys.SyncDatabase.QueryAsync<DO_Item>(query, itemUidsForDocuments.Cast<object>().ToArray());
            return itemWithDocumentList;
        }

        /// <summary>
        /// Counts header lines and body lines of the template separately, skipping items of two
        /// fixed item styles, then adds the counts. For example, 4 header lines and 10 body lines
        /// give 14.
        /// </summary>
        public static async Task<int> GetTemplateTotalLines(string templateUid)
        {

            string queryForHeaderItem = $@"SELECT Count(*) FROM DO_TemplateHeaderItem JOIN DO_Item ON DO_TemplateHeaderItem.ItemUid=DO_Item.ItemUid WHERE TemplateUid = ? AND DO_Item.ItemStyleUid!='672AF930-1873-EA11-80F9-0050562E716F' AND DO_Item.ItemStyleUid!='DF963858-1873-EA11-80F9-0050562E716F' ";
            var countTemplateHeaderItem = await GlobalKeys.SyncDatabase.ExecuteScalarAsync<int>(queryForHeaderItem, templateUid);

            string queryForItem = $@"SELECT Count(*) FROM DO_TemplateItem JOIN DO_Item ON DO_TemplateItem.ItemUid=DO_Item.ItemUid WHERE TemplateUid = ? AND DO_Item.ItemStyleUid!='672AF930-1873-EA11-80F9-0050562E716F' AND DO_Item.ItemStyleUid!='DF963858-1873-EA11-80F9-0050562E716F' ";
            var countTemplateItem = await GlobalKeys.SyncDatabase.ExecuteScalarAsync<int>(queryForItem, templateUid);

            return countTemplateHeaderItem + countTemplateItem;
        }

        /// <summary>
        /// Resolves a template item to its DO_Item through the join, returning the first match or
        /// null.
        /// </summary>
        public static async Task<DO_Item> GetItemByTemplateItemUid(string templateItemUid)
        {
            string query = $@"SELECT i.* FROM DO_TemplateItem ti INNER JOIN DO_Item i ON ti.ItemUid = i.ItemUid WHERE ti.TemplateItemUid = ?";
            return (await GlobalKeys.SyncDatabase.QueryAsync<DO_Item>(query, templateItemUid)).FirstOrDefault();
        }
        /// <summary>
        /// Receives the two columns that GetTemplateNameByTemplateUid selects.
        /// </summary>
        public class TemplateZoneNames
        {
            public string TemplateName { get; set; }    
            public string ZoneName { get; set; }    
        }
        /// <summary>
        /// Extends DO_Item with the aliased columns of the template item queries. The property
        /// names must match the SQL aliases, because sqlite-net fills properties by column name.
        /// </summary>
        public class ItemWithTemplateItemUid : DO_Item
        {
            public string TemplateItemUid { get; set; }
            public string UnitName { get; set; }
            public bool MandatoryData { get; set; }
            public bool IsConditional { get; set; }
            public string ConditionalParentUID { get; set; }
            public string ConditionalParentValue { get; set; }
        }
    }
}
