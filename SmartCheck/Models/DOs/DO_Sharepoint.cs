/*
 * Plain JSON shape that carries only an organization uid and has no SQLite key.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Sharepoint
    /// </summary>
    public class DO_Sharepoint
    {
        public string OrganizationUid { get; set; }
    }
}
