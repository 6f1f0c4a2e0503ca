/*
 * Exposes a settable Command that callers can bind for a save action.
 */
using SmartCheck.Common;
using Xamarin.Forms;

namespace SmartCheck.Services.IPopupActions
{
    public class ICommentary
    {
        public Command SaveCommand { get; set; }

        public void SaveComentary()
        {

        }
    }
}
