/*
 * A zone summary for binding: uid, name, description, four integer checklist counters and a text
 * color. Only HasPhotosToDownload notifies the view when it changes, so other values changed after
 * binding are not pushed to the view by this class.
 */
using MvvmHelpers;
using Xamarin.Forms;

namespace SmartCheck.Models
{
    public class VDO_Zone:ObservableObject
    {
        public string ZoneUid { get; set; }
        public string ZoneName { get; set; }
        public string ZoneDescription { get; set; }

        public int ChecklistEncurso { get; set; }
        public int ChecklistEnviados { get; set; }
        public int ChecklistPeriodicosCaducados { get; set; }
        public int ChecklistPeriodicosPorComenzar { get; set; }

        public bool HasPhotosToDownload
        {
            get => hasPhotosToDownload;
            set => SetProperty(ref hasPhotosToDownload, value);
        }
        private bool hasPhotosToDownload;

        public Color TextColorCaducated { get; set; }
    }
}
