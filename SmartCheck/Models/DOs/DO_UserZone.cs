/*
 * SQLite row linking a user to a zone within an organization, keyed by its own UserZoneUid, with
 * creation and change times and an integer Enabled flag.
 */
using System;
using SQLite;

namespace SmartCheck.Models.DOs
{
    public class DO_UserZone
    {
        [PrimaryKey]
        public string UserZoneUid { get; set; }
        public string UserUid { get; set; }
        public string ZoneUid { get; set; }

        public DateTime CreatedAt { get; set; }
        public DateTime ChangedAt { get; set; }
        public int Enabled { get; set; }
        public string OrganizationUid { get; set; }


        public DO_UserZone() { }

    }
}
