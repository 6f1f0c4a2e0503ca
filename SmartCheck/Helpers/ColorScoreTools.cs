/*
 * Maps a score identifier string to the colour used to paint it, through one static lookup with no
 * shared state.
 */
using Xamarin.Forms;

namespace SmartCheck.Helpers

{
    public static class ColorScoreTools
    {
        public static Color GetColorFromScoreUid(string scoreUid)
        {
            Color _color = Color.White;

            // Matching is exact and case-sensitive; the third listed uid and every other value,
            // null included, fall to light gray, so White is never returned.
            switch (scoreUid)
            {
                case "523BF0E7-EC74-EA11-80F9-0050562E716F":
                    _color = Color.Red;
                    break;
                case "F95A91CD-EC74-EA11-80F9-0050562E716F":
                    _color = Color.Green;
                    break;
                case "263750E0-EC74-EA11-80F9-0050562E716F":
                   _color = Color.LightGray;
                    break;
                default:
                    _color = Color.LightGray;
                    break;
            }

            return _color;
        }

    }
}
