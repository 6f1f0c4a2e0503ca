/*
 * Unit row in SQLite and JSON, grouped through UnitGroupUid and scoped to an organization. Items
 * refer to it through UnitUid.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Unidades
    /// </summary>
    public class DO_Unit : DOBase
    {
        [PrimaryKey]
        public string UnitUid { get; set; }
        public string UnitGroupUid { get; set; }
        public string UnitName { get; set; }
        public string UnitDescription { get; set; }
        public string UnitOrder { get; set; }
        public string OrganizationUid { get; set; }
    }
}
