/*
 * An Entry subtype that adds nothing beyond an empty constructor.
 */
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    public class BorderLessEntry : Entry
    {
        public BorderLessEntry()
        {

        }
    }
}
