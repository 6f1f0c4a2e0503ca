/*
 * Link row that joins an item uid to a binary uid, with a name and a contract uid. It is stored in
 * SQLite and serialized to JSON.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Item binario
    /// </summary>
    public class DO_ItemBinary : DOBase
    {
        [PrimaryKey]
        public string ItemBinaryUid { get; set; }
        public string ItemUid { get; set; }
        public string BinaryUid { get; set; }
        public string ItemBinaryName { get; set; }
        public string ContractUid { get; set; }
    }
}
