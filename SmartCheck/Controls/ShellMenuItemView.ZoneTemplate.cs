/*
 * Builds a data template that shows each zone item as a single-line label in grid column zero,
 * displaying its ZoneName and sending taps to Zone_Tapped. The label style is looked up in this
 * view's resources first, then in the application's, and is null if neither has the key.
 */
using SmartCheck.Behaviors;
using SmartCheck.Common;
using SmartCheck.Helpers;
using SmartCheck.Helpers.Extensions;
using SmartCheck.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls
{
    public partial class ShellMenuItemView : ContentView
    {
        #region Methods

        private DataTemplate CreateZoneTemplate()
        {
            return new DataTemplate(() =>
            {
                var zoneLabel = new Label
                {
                    Style = FindStyle("TextLateralMenu"),
                    MaxLines = 1,
                    LineHeight = 20d,
                    VerticalTextAlignment = TextAlignment.Center
                };
                zoneLabel.SetValue(Grid.ColumnProperty, 0);
                zoneLabel.SetBinding(Label.TextProperty, "ZoneName");

                var zoneTapGesture = new TapGestureRecognizer();
                // Binding to "." makes the whole bound zone item the command parameter, not one of
                // its properties.
                zoneTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                zoneTapGesture.Tapped += Zone_Tapped;
                zoneLabel.GestureRecognizers.Add(zoneTapGesture);

                return zoneLabel;
            });
        }

        private Style FindStyle(string key)
        {
            // Local resources win. A value under the key that is not a Style returns null instead
            // of falling through to application resources.
            if (Resources != null && Resources.TryGetValue(key, out object localValue))
                return localValue as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                return appValue as Style;
            return null;
        }

        #endregion
    }
}
