/*
 * Link row that attaches a binary to a report by uid, with the user uid and a display name. It is
 * stored in SQLite and serialized to JSON.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Binario del informe
    /// </summary>
    public class DO_ReportBinary : DOBase
    {
        [PrimaryKey]
        public string ReportBinaryUid { get; set; }
        public string UserUid { get; set; }
        public string ReportUid { get; set; }
        public string BinaryUid { get; set; }
        public string ReportBinaryName { get; set; }
    }
}
