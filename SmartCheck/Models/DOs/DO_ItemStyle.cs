/*
 * Item style row in SQLite and JSON. It points to its item type through ItemTypeUid, and
 * ItemStyleOrder is held as text.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Estilo del item
    /// </summary>
    public class DO_ItemStyle : DOBase
    {
        [PrimaryKey]
        public string ItemStyleUid { get; set; }
        public string ItemStyleName { get; set; }
        public string ItemStyleDescription { get; set; }
        public string ItemStyleOrder { get; set; }
        public string ItemTypeUid { get; set; }
    }
}
