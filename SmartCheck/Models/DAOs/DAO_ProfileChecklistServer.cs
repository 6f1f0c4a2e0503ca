/*
 * Looks up a checklist server profile by identifier in SyncDatabase, returning the first match or
 * null when none exists.
 */
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using System.Linq;
using System.Threading.Tasks;

namespace SmartCheck.Models.DAOs {
    public class DAO_ProfileChecklistServer {

        public static async Task<DO_Profile_ChecklistServer> GetProfileUserByUID(string profileUID) {
            string query = "SELECT * FROM DO_Profile_ChecklistServer WHERE ProfileUid = ?";
            var profile = await GlobalKeys.SyncDatabase.QueryAsync<DO_Profile_ChecklistServer>(query, profileUID);
            return profile.FirstOrDefault();
        }

    }
}
