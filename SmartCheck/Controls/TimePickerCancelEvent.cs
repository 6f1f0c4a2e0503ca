using System;
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    /// <summary>
    /// Class: TimePickerCancelEvent
    /// Description: This class holds the event of when the dialogs cancel button is pushed
    /// This is a custom class made for SMARTCheck as it was needed. It is advised to only use this for
    /// canceling the event or when you need a way to allow multiple instances of the timerpickers.
    /// </summary>
    public class TimePickerCancelEvent : TimePicker
    {
        public delegate void OnCancel();
        public event OnCancel OnCancelEvent;
        /// <summary>
        /// Stays null until something assigns it, so check before invoking.
        /// </summary>
        public Action ShowPicker;
        public TimePickerCancelEvent() : base() { }
        public void OnCancelled()
        {
            // With no subscribers the event is null, so cancelling then does nothing instead of
            // throwing.
            OnCancelEvent?.Invoke();
        }
    }
}
