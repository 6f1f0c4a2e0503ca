/*
 * Profile row stored in SQLite and JSON. IsDefault is held as a string rather than a bool, so it
 * does not go through JsonBooleanConverter.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Perfil
    /// </summary>
    public class DO_Profile_ChecklistServer : DOBase
    {
        [PrimaryKey]
        public string ProfileUid { get; set; }
        public string ProfileName { get; set; }
        public string ProfileDescription { get; set; }
        public string IsDefault { get; set; }
    }
}
