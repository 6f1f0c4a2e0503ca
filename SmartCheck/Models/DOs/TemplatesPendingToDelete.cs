/*
 * SQLite row keyed by a template uid, holding a state string for that template.
 */
using SQLite;

namespace SmartCheck.Models.DOs
{
    public class TemplatesPendingToDelete
    {
        [PrimaryKey]
        public string ToDeleteTemplateUid { get; set; }
        public string StateTemplate { get; set; }
    }
}
