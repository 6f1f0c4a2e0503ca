/*
 * A view-side file record with name, extension, format, url and local path; only Format raises a
 * change notification.
 */
using MvvmHelpers;

namespace SmartCheck.Models
{
    public class VDO_Binary : ObservableObject
    {
        public string BinaryExt { get; set; }
        public string BinaryName { get; set; }

        private string format;
        /// <summary>
        /// The setter notifies on every assignment, even one with an unchanged value, because it
        /// skips SetProperty's equality check.
        /// </summary>
        public string Format
        {
            get => format;
            set
            {
                format = value;
                OnPropertyChanged(nameof(Format));
            }
        }
        public string BinaryUrl { get; set; }
        public string BinaryPath { get; set; }
    }
}
