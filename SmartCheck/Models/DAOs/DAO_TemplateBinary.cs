/*
 * Returns every DO_TemplateBinary row from the sync store, with no filter.
 */
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SmartCheck.Models.DAOs
{
    public static class DAO_TemplateBinary
    {
        public static Task<List<DO_TemplateBinary>> GetAll()
        {
            string query = $@"SELECT * FROM DO_TemplateBinary ";
            return GlobalKeys.SyncDatabase.QueryAsync<DO_TemplateBinary>(query);
        }
    }
}
