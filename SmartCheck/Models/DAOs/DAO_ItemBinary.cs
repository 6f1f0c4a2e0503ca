/*
 * Returns every item-to-binary link row from SyncDatabase, with no filter or ordering.
 */
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SmartCheck.Models.DAOs {
    public static class DAO_ItemBinary {
        public static Task<List<DO_ItemBinary>> GetAll() {
            string query = $"SELECT * FROM DO_ItemBinary ";
            return GlobalKeys.SyncDatabase.QueryAsync<DO_ItemBinary>(query);
        }
    }
}
