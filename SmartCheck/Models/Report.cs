/*
 * Holds one report line: an item name and its answer value, with the template header item and
 * style uids.
 */
namespace SmartCheck.Models
{
    public class Report
    {
        public string ItemName { get; set; }
        public string AnswerValue { get; set; }
        public string TemplateHeaderItemUid { get; set; }
        public string ItemStyleUid { get; set; }
    }
}
