/*
 * Places an item in a template's body with mandatory text, a parent uid and conditional data.
 * Unlike the header variant, its order is a nullable float.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Item de plantilla
    /// </summary>
    public class DO_TemplateItem : DOBase
    {
        [PrimaryKey]
        public string TemplateItemUid { get; set; }
        public string TemplateItemMandatory { get; set; }
        public string TemplateItemParentUid { get; set; }
        /// <summary>
        /// Because the order is nullable, an item with no order is stored as null rather than zero.
        /// </summary>
        public float? TemplateItemOrder { get; set; }
        public string TemplateUid { get; set; }
        public string ItemUid { get; set; }
        [JsonConverter(typeof(JsonBooleanConverter))]
        public bool IsConditional { get; set; }
        public string ConditionalParentUID { get; set; }
        public string ConditionalParentValue { get; set; }
    }
}
