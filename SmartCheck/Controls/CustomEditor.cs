/*
 * Subclasses Editor with an empty constructor and no added behaviour.
 */
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    public class CustomEditor : Editor
    {
        public CustomEditor()
        {
        }
    }
}
