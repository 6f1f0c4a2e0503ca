/*
 * SQLite row for a named, described zone belonging to an organization, keyed by ZoneUid.
 */
using SQLite;

namespace SmartCheck.Models.DOs
{
    public class DO_Zone : DOBase
    {
        [PrimaryKey]
        public string ZoneUid { get; set; }
        public string ZoneName { get; set; }
        public string ZoneDescription { get; set; }
        public string OrganizationUid { get; set; }
    }
}
