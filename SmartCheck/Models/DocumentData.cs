/*
 * Bundles the documents to be written to the database for one report item with that item's uid,
 * its previous comment and whether it is answered or has an action.
 */
using SmartCheck.Models.DOs;
using System.Collections.ObjectModel;

namespace SmartCheck.Models
{
    public class DocumentData
    {
        public ObservableCollection<DO_Binary> DocumentsWriteDB { get; set; }
        public string ReportItemUid { get; set; }
        public string PreviousComment { get; set; }
        public bool IsAnswered { get; set; }
        public bool HasAction { get; set; }
    }
}
