/*
 * Option entry for a selector. ToString returns the option name, so controls that display items
 * through ToString show that name.
 */
namespace SmartCheck.Models.VDOs
{
    public class VDO_ItemSelectorData
    {
        public string QuestionOptionName { get; set; }
        public string QuestionOptionUid { get; set; }
        public string QuestionGroupOptionUid { get; set; }
        public string ScoreUid { get; set; }
        public double QuestionGroupOptionOrder { get; set; }

        public override string ToString()
        {
            return QuestionOptionName;
        }
    }
}
