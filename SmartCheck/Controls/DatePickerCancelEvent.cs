/*
 * A DatePicker that reports a cancelled selection: calling OnCancelled raises OnCancelEvent to
 * subscribers.
 */
using System;
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    public class DatePickerCancelEvent : DatePicker
    {
        public delegate void OnCancel();

        public event OnCancel OnCancelEvent;
        public Action ShowPicker;

        public DatePickerCancelEvent()
        {
        }

        public void OnCancelled()
        {
            // Does nothing when no handler is subscribed.
            OnCancelEvent?.Invoke();
        }
    }
}
