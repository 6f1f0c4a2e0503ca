/*
 * Link row that attaches a binary to a report item by uid, with the user uid, a contract uid and a
 * display name. It is stored in SQLite and JSON.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Item Binario del reporte
    /// </summary>
    public class DO_ReportItemBinary : DOBase
    {
        [PrimaryKey]
        public string ReportItemBinaryUid { get; set; }
        public string UserUid { get; set; }
        public string ReportItemUid { get; set; }
        public string BinaryUid { get; set; }
        public string ContractUid { get; set; }
        public string ReportItemBinaryName { get; set; }
    }
}
