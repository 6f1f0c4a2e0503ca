/*
 * Short click-feedback animations for a Xamarin.Forms View. Each method awaits its steps one after
 * another and leaves the view back in its resting state, so the same animation can be replayed on
 * the next click.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using ZXing;

namespace SmartCheck.Services.Animations
{
    public static class AnimationsClick
    {

        public enum AnimationType { Fade, FlipHorizontal, FlipVertical, Rotate, Scale, Shake }

        public static async Task AnimFade(View view)
        {
            // Dims to 30% opacity in 40 ms, then restores it over 120 ms, for 160 ms in all.
            await view.FadeTo(0.3, 40);
            await view.FadeTo(1, 120);
        }

        public static async Task AnimScale(View view)
        {
            await view.ScaleTo(1.02, 40, Easing.Linear);
            await view.ScaleTo(1, 120, Easing.Linear);
        }

        public static async Task AnimRotate(View view)
        {
            await view.RotateTo(360, 200, Easing.Linear);
            // Rotation stays at 360 after the animation. Resetting it to 0 lets the next
            // RotateTo(360) turn the view again instead of finding it already at the target.
            view.Rotation = 0;
        }

        public static async Task AnimFlipHorizontal(View view)
        {
            await view.RotateYTo(90, 200);
            await view.RotateYTo(0, 200);
        }

        public static async Task AnimFlipVertical(View view)
        {
            await view.RotateXTo(90, 200);
            await view.RotateXTo(0, 200);
        }

        public static async Task AnimShake(View view)
        {
            // The offsets shrink from 15 to 10 to 5, alternating sides, over six 50 ms steps (300
            // ms).
            await view.TranslateTo(-15, 0, 50);
            await view.TranslateTo(15, 0, 50);
            await view.TranslateTo(-10, 0, 50);
            await view.TranslateTo(10, 0, 50);
            await view.TranslateTo(-5, 0, 50);
            await view.TranslateTo(5, 0, 50);
            // The last step ends at +5, so TranslationX is set back to 0 to recentre the view.
            view.TranslationX = 0;
        }

    }
}
