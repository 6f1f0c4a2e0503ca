/*
 * Link row that attaches a binary to a template, stored in SQLite and JSON under its own key.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Binario de plantilla
    /// </summary>
    public class DO_TemplateBinary : DOBase
    {
        [PrimaryKey]
        public string TemplateBinaryUid { get; set; }
        public string BinaryUid { get; set; }
        public string TemplateUid { get; set; }
    }
}
