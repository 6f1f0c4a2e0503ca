/*
 * Reads template data for zones from SyncDatabase: the templates assigned to a zone and the number
 * of documents per template.
 */
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using SmartCheck.Models.VDOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SmartCheck.Models.DAOs {
    public class DAO_CheckListPlantillas {
        public static Task<List<VDO_Checklist>> GetZoneCheckList(string zoneUid) {
            // Returns only templates whose StatusUid equals the fixed identifier in the query;
            // columns from both joined tables map onto VDO_Checklist.
            string query = "SELECT * FROM DO_TemplateZone JOIN DO_Template ON (DO_TemplateZone.TemplateUid = DO_Template.TemplateUid) WHERE ZoneUid =? AND DO_Template.StatusUid= 'DB9DEC25-EB74-EA11-80F9-0050562E716F'";
            return GlobalKeys.SyncDatabase.QueryAsync<VDO_Checklist>(query, zoneUid);
        }

        public static Task<int> GetCountZoneCheckListDocuments(string templateUid) {
            // Counts link rows, so a template with no documents yields 0.
            string query = "SELECT COUNT(*) FROM DO_TemplateBinary WHERE TemplateUid =?";
            return GlobalKeys.SyncDatabase.ExecuteScalarAsync<int>(query, templateUid);
        }
    }
}
