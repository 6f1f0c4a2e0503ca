/*
 * Entry that rewrites typed decimal marks so they match the current UI culture's currency decimal
 * separator.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    public class ExtendedEntry : Entry
    {
        protected override void OnTextChanged(string oldValue, string newValue)
        {
            base.OnTextChanged(oldValue, newValue);

            if (this.Text != null)
            {
                char replacement = ',';
                if (CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator == ",")
                {
                    replacement = '.';
                }
                // With "," as the separator, "2.5" becomes "2,5". Assigning Text re-enters this
                // override, which then finds nothing to replace.
                this.Text = this.Text.Replace(replacement, CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator.ToCharArray()[0]);
            }
        }
    }
}
