/*
 * A white-backgrounded Shell that carries a list of tab icon names and a mobile flag, and raises
 * property change notifications from their setters so bindings can react.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    public class CustomShell : Shell
    {
        private List<string> iconsNameTabs = new List<string>();
        private bool isShellMobile;

        public List<string> IconsNameTabs
        {
            get => iconsNameTabs;
            set
            {
                iconsNameTabs = value;
                // Raised on every assignment, even when the value is unchanged; replacing the list
                // notifies, but adding to or removing from it in place does not.
                OnPropertyChanged("IconsNameTabs");
            }
        }

        public bool IsShellMobile
        {
            get => isShellMobile;
            set
            {
                isShellMobile = value;
                OnPropertyChanged("IsShellMobile");
            }
        }

        public CustomShell()
        {
            BackgroundColor = Color.White;
        }
    }
}
