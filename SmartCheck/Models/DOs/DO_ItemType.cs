/*
 * Item type row in SQLite and JSON that belongs to an organization uid. Item styles refer to it
 * through ItemTypeUid, and its order is held as text.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Tipo de item
    /// </summary>
    public class DO_ItemType : DOBase
    {
        [PrimaryKey]
        public string ItemTypeUid { get; set; }
        public string ItemTypeName { get; set; }
        public string ItemTypeDescription { get; set; }
        public string OrganizationUid { get; set; }
        public string ItemTypeOrder { get; set; }
    }
}
