/*
 * Provides an Image that pulses when tapped and can spin continuously while a bindable flag is
 * true. A tap runs a short scale-up and scale-down animation guarded by a busy flag, then executes
 * the bound command. A second tap recognizer with no handler of its own is exposed for callers to
 * use. Setting RotateImage to true starts a rotation loop tied to a cancellation token source, and
 * setting it to false cancels that source and snaps the rotation back to zero.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    public class ImageAnimed : Image
    {
        /// <summary>
        /// Duration in milliseconds of each half of the tap pulse, so one full pulse takes about
        /// 140 ms.
        /// </summary>
        const int animationTime = 70;
        /// <summary>
        /// Stops pulses from overlapping when taps arrive faster than the animation can finish.
        /// </summary>
        bool _inAnimation = false;
        /// <summary>
        /// Non-null exactly while a rotation loop should be running; a non-null value prevents a
        /// second loop from starting.
        /// </summary>
        CancellationTokenSource _rotationCancellationTokenSource;

        public ImageAnimed()
        {
            OnTap = new TapGestureRecognizer();

            var onTapAnimated = new TapGestureRecognizer();
            onTapAnimated.Tapped += async (sender, e) =>
            {
                try
                {
                    if (!_inAnimation)
                    {
                        _inAnimation = true;
                        var btn = (ImageAnimed)sender;

                        await btn.ScaleTo(1.2, animationTime * 1);
                        await btn.ScaleTo(1.0, animationTime * 1);

                        _inAnimation = false;
                    }
                }
                catch (Exception) { }
                finally
                {
                    // Runs in finally, so the command executes on every tap, including taps
                    // skipped because a pulse is in progress and taps where the animation threw.
                    // The control itself is passed as the parameter.
                    if (ExecuteCommand != null)
                        ExecuteCommand.Execute(this);
                }
            };

            GestureRecognizers.Add(onTapAnimated);
            // Both recognizers fire on a tap; OnTap is public so outside code can subscribe to its
            // Tapped event.
            GestureRecognizers.Add(OnTap);
        }

        public TapGestureRecognizer OnTap { get; private set; }
        public static readonly BindableProperty RotateImageProperty =
            BindableProperty.Create("RotateImage", typeof(bool), typeof(ImageAnimed), false, BindingMode.TwoWay, propertyChanged: _OnRotationChanged);

        public bool RotateImage
        {
            get { return (bool)GetValue(RotateImageProperty); }
            set { SetValue(RotateImageProperty, value); }
        }

        static void _OnRotationChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ImageAnimed)bindable;

            if ((bool)newValue)
            {
                if (control._rotationCancellationTokenSource == null)
                {
                    control._rotationCancellationTokenSource = new CancellationTokenSource();

                    // The loop is started through Task.Run and is not awaited; only the token
                    // stops it.
                    Task.Run(() => { return control._AnimedRotation(control, control._rotationCancellationTokenSource.Token); });

                }
            }
            else
            {
                if (control._rotationCancellationTokenSource != null)
                {
                    // Cancelling and then clearing the source lets a later true value create a
                    // fresh source and a new loop.
                    control._rotationCancellationTokenSource.Cancel();
                    control._rotationCancellationTokenSource = null;
                    control._ResetRotation(control);
                }
            }

        }

        public static readonly BindableProperty ExecuteCommandProperty =
        BindableProperty.Create("ExecuteCommand", typeof(Command), typeof(ImageAnimed), null, BindingMode.TwoWay);

        public Command ExecuteCommand
        {
            get { return (Command)GetValue(ExecuteCommandProperty); }
            set { SetValue(ExecuteCommandProperty, value); }
        }

        async System.Threading.Tasks.Task _AnimedRotation(Xamarin.Forms.Image image, CancellationToken token)
        {
            // The token is checked once per full turn, so cancellation takes effect between turns.
            // Each turn rotates to -360 over 1000 ms with easing and then jumps back to 0 with no
            // duration, so consecutive turns look like one continuous spin.
            while (!token.IsCancellationRequested)
            {
                await image.RotateTo(-360, 1000, Easing.CubicInOut);
                await image.RotateTo(0, 0);
            }
        }

        void _ResetRotation(Xamarin.Forms.Image image)
        {
            image.Rotation = 0;
        }
    }
}
