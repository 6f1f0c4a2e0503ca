/*
 * Unit group row in SQLite and JSON. Units point to it through UnitGroupUid, and its order is kept
 * as a string.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Grupo de unidades
    /// </summary>
    public class DO_UnitGroup : DOBase
    {
        [PrimaryKey]
        public string UnitGroupUid { get; set; }
        public string UnitGroupName { get; set; }
        public string UnitGroupDescription { get; set; }
        public string UnitGroupOrder { get; set; }
        public string OrganizationUid { get; set; }
    }
}
