/*
 * Makes a view tappable with one TapGestureRecognizer, created with the behavior, added to the
 * view on attach and removed on detach. Each tap first awaits the animation chosen by
 * AnimationType, which is Fade unless set. Only then does the command run, if it can execute.
 */
using System.Windows.Input;
using SmartCheck.Services.Animations;
using Xamarin.Forms;

namespace SmartCheck.Behaviors
{
    /* Al tocar el control: animacion y despues el comando */
    public class TapAnimCommandBehavior : BehaviorBase<View>
    {
        public static readonly BindableProperty AnimationTypeProperty = BindableProperty.Create(nameof(AnimationType), typeof(AnimationsClick.AnimationType), typeof(TapAnimCommandBehavior), AnimationsClick.AnimationType.Fade);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapAnimCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapAnimCommandBehavior));

        public AnimationsClick.AnimationType AnimationType
        {
            get => (AnimationsClick.AnimationType)GetValue(AnimationTypeProperty);
            set => SetValue(AnimationTypeProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// The same recognizer object is added and removed, and its Tapped handler is hooked once
        /// in the constructor, not on every attach.
        /// </summary>
        readonly TapGestureRecognizer tap = new TapGestureRecognizer();

        public TapAnimCommandBehavior()
        {
            tap.Tapped += OnTapped;
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.GestureRecognizers.Add(tap);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            bindable.GestureRecognizers.Remove(tap);
            base.OnDetachingFrom(bindable);
        }

        async void OnTapped(object sender, System.EventArgs e)
        {
            // The animation runs on the view the behavior is attached to, not on the tap's sender.
            var view = AssociatedObject;
            // An AnimationType outside these six cases skips the animation and goes straight to
            // the command.
            switch (AnimationType)
            {
                case AnimationsClick.AnimationType.Fade: await AnimationsClick.AnimFade(view); break;
                case AnimationsClick.AnimationType.Scale: await AnimationsClick.AnimScale(view); break;
                case AnimationsClick.AnimationType.Rotate: await AnimationsClick.AnimRotate(view); break;
                case AnimationsClick.AnimationType.FlipHorizontal: await AnimationsClick.AnimFlipHorizontal(view); break;
                case AnimationsClick.AnimationType.FlipVertical: await AnimationsClick.AnimFlipVertical(view); break;
                case AnimationsClick.AnimationType.Shake: await AnimationsClick.AnimShake(view); break;
            }
            // The command runs only after the animation has finished. There is no fallback to the
            // event arguments, so an unset CommandParameter is passed as null.
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
