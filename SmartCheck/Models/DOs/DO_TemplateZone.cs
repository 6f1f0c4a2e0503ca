/*
 * Link row that ties a template to a zone within an organization, stored in SQLite and JSON under
 * its own key.
 */
using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Zonas de plantilla
    /// </summary>
    public class DO_TemplateZone : DOBase
    {
        [PrimaryKey]
        public string TemplateZoneUid { get; set; }
        public string TemplateUid { get; set; }
        public string ZoneUid { get; set; }
        public string OrganizationUid { get; set; }
    }
}
