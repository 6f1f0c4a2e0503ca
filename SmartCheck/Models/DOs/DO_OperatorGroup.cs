/*
 * Operator group row in SQLite and JSON. Operators point to it through OperatorGroupUid, and its
 * order is kept as a string.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Grupo de operadores
    /// </summary>
    public class DO_OperatorGroup : DOBase
    {
        [PrimaryKey]
        public string OperatorGroupUid { get; set; }
        public string OperatorGroupName { get; set; }
        public string OperatorGroupDescription { get; set; }
        public string OperatorGroupOrder { get; set; }
    }
}
