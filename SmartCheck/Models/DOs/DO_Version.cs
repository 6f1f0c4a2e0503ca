/*
 * SQLite row keyed by a version number string, recording when that version was updated.
 */
using System;
using SQLite;

namespace SmartCheck.Models.DOs
{
    public class DO_Version : DOBase
    {
        [PrimaryKey]
        public string VersionNumber { get; set; }
        public DateTime UpdateDate { get; set; }
    }
}
