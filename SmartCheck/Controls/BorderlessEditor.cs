/*
 * An Editor subtype that adds no members of its own beyond an empty constructor.
 */
using Xamarin.Forms;

namespace SmartCheck.Controls {
    public class BorderlessEditor : Editor {
        public BorderlessEditor () {
        }
    }
}
