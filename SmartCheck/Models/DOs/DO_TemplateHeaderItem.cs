/*
 * Places an item in a template's header. The mandatory flag, parent uid and order are all kept as
 * text, and condition data names a parent uid and a parent value.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Item de plantilla de cabecera
    /// </summary>
    public class DO_TemplateHeaderItem : DOBase
    {
        [PrimaryKey]
        public string TemplateHeaderItemUid { get; set; }
        public string TemplateHeaderItemMandatory { get; set; }
        public string TemplateHeaderItemParentUid { get; set; }
        public string TemplateHeaderItemOrder { get; set; }
        public string TemplateUid { get; set; }
        public string ItemUid { get; set; }
        /// <summary>
        /// Read and written through JsonBooleanConverter.
        /// </summary>
        [JsonConverter(typeof(JsonBooleanConverter))]
        public bool IsConditional { get; set; }
        public string ConditionalParentUID { get; set; }
        public string ConditionalParentValue { get; set; }
    }
}
