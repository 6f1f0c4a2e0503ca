/*
 * Carries the title, message and accept and cancel button texts used to set up a custom popup.
 */
namespace SmartCheck.Models
{
    public class CustomPopUpInitializeParameters
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string AcceptedText { get; set; }
        public string CancelledText { get; set; }
    }
}
