/*
 * Operator row kept in SQLite and JSON. It is grouped through OperatorGroupUid and scoped to an
 * organization, and items select one through their OperatorUid field.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Operador
    /// </summary>
    public class DO_Operator : DOBase
    {
        [PrimaryKey]
        public string OperatorUid { get; set; }
        public string OperatorGroupUid { get; set; }
        public string OperatorName { get; set; }
        public string OperatorDescription { get; set; }
        public string OperatorOrder { get; set; }
        public string OrganizationUid { get; set; }
    }
}
