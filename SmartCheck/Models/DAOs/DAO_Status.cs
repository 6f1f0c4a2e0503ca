/*
 * Looks up a status row by name in the sync store and returns the first match, or null when the
 * name is unknown.
 */
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace SmartCheck.Models.DAOs
{
    public class DAO_Status
    {
        public static async Task<DO_Status> GetStatusByName(string nameState)
        {
            string query = $@"SELECT * FROM DO_Status WHERE DO_Status.StatusName = ?";
            DO_Status status = (await GlobalKeys.SyncDatabase.QueryAsync<DO_Status>(query, nameState)).FirstOrDefault();
            return status;
        }
    }
}
