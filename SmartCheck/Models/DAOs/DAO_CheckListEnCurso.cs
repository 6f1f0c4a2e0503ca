/*
 * Finds the reports in ReportsDatabase that use any template assigned to a zone, in two steps that
 * span both databases.
 */
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SmartCheck.Models.DAOs {
    public class DAO_CheckListEnCurso {
        public static async Task<List<DO_Report>> GetCheckListEnCurso(string zoneUid) {
            string query = "SELECT DO_Template.TemplateUid FROM DO_TemplateZone JOIN DO_Template ON (DO_TemplateZone.TemplateUid = DO_Template.TemplateUid) WHERE ZoneUid =?";
            var templates = await GlobalKeys.SyncDatabase.QueryAsync<DO_Template>(query, zoneUid);
            // The identifiers are boxed as objects so they can be passed as the argument array,
            // and the IN list gets one ? per identifier.
            object[] templateUids = templates.Select(x => (object)x.TemplateUid).ToArray();

            query = $"SELECT * FROM DO_Report WHERE DO_Report.TemplateUid  IN ({string.Join(",", templateUids.Select(x => "?"))})";
            var result = await GlobalKeys.ReportsDatabase.QueryAsync<DO_Report>(query, templateUids);

            return result;
        }
    }
}
