// Stand-in for Rg.Plugins.Popup: PopupPage, PopupNavigation with a real PopupStack (pushed pages
// appear over the app, popped ones disappear), the animations the app configures (stored only),
// and the Android entry points Popup.Init / Popup.SendBackPressed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
        void Preparing(View content, PopupPage page);
        void Disposing(View content, PopupPage page);
        Task Appearing(View content, PopupPage page);
        Task Disappearing(View content, PopupPage page);
    }
}

namespace Rg.Plugins.Popup.Animations
{
    using Rg.Plugins.Popup.Enums;

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
        public void Preparing(View content, PopupPage page) { }
        public void Disposing(View content, PopupPage page) { }
        /// <summary>
        /// Both tasks complete at once, so no popup is ever animated here; the library's
        /// ScaleAnimation scales and moves the content and fades the background over DurationIn and
        /// DurationOut.
        /// </summary>
        public Task Appearing(View content, PopupPage page) => Task.CompletedTask;
        public Task Disappearing(View content, PopupPage page) => Task.CompletedTask;
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty HasKeyboardOffsetProperty = BindableProperty.Create(nameof(HasKeyboardOffset), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty BackgroundInputTransparentProperty = BindableProperty.Create(nameof(BackgroundInputTransparent), typeof(bool), typeof(PopupPage), false);
        public static readonly BindableProperty HasSystemPaddingProperty = BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage),
            new Animations.ScaleAnimation());
        public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        public bool HasKeyboardOffset { get => (bool)GetValue(HasKeyboardOffsetProperty); set => SetValue(HasKeyboardOffsetProperty, value); }
        public bool BackgroundInputTransparent { get => (bool)GetValue(BackgroundInputTransparentProperty); set => SetValue(BackgroundInputTransparentProperty, value); }
        public bool HasSystemPadding { get => (bool)GetValue(HasSystemPaddingProperty); set => SetValue(HasSystemPaddingProperty, value); }
        public IPopupAnimation Animation { get => (IPopupAnimation)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }
        public bool IsAnimationEnabled { get; set; } = true;
        public event EventHandler BackgroundClicked;

        protected virtual void OnAppearingAnimationBegin() { }
        protected virtual void OnAppearingAnimationEnd() { }
        protected virtual void OnDisappearingAnimationBegin() { }
        protected virtual void OnDisappearingAnimationEnd() { }
        protected virtual Task OnAppearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        /// <summary>
        /// The animation hooks and the appearing event run, but Animation is never called, unlike
        /// the library, which runs Preparing and Appearing on the content when animation is on.
        /// </summary>
        internal async Task ShowAsync()
        {
            OnAppearingAnimationBegin(); await OnAppearingAnimationBeginAsync();
            SendAppearing();
            OnAppearingAnimationEnd(); await OnAppearingAnimationEndAsync();
        }

        internal async Task HideAsync()
        {
            OnDisappearingAnimationBegin(); await OnDisappearingAnimationBeginAsync();
            SendDisappearing();
            OnDisappearingAnimationEnd(); await OnDisappearingAnimationEndAsync();
        }

        /// <summary>A tap outside the popup's content: closes it when the page allows it.</summary>
        public async Task SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (OnBackgroundClicked()) await PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        sealed class PopupStackNavigation : IPopupNavigation
        {
            readonly List<PopupPage> stack = new List<PopupPage>();
            public IReadOnlyList<PopupPage> PopupStack { get { lock (stack) return stack.ToList(); } }

            /// <summary>
            /// The animate argument is ignored here; the library skips the animation when it is
            /// false.
            /// </summary>
            public async Task PushAsync(PopupPage page, bool animate = true)
            {
                lock (stack)
                {
                    if (stack.Contains(page)) throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                    stack.Add(page);
                }
                page.Parent = Application.Current;
                await page.ShowAsync();
            }

            public Task PopAsync(bool animate = true)
            {
                var top = PopupStack.LastOrDefault() ?? throw new IndexOutOfRangeException("No Page in PopupStack");
                return RemovePageAsync(top, animate);
            }

            public async Task PopAllAsync(bool animate = true)
            {
                if (PopupStack.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
                foreach (var p in PopupStack.Reverse()) await RemovePageAsync(p, animate);
            }

            public async Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                lock (stack) if (!stack.Remove(page)) throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                await page.HideAsync();
                page.Parent = null;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);
        public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// Init only sets this flag and ignores the activity and bundle, whereas the library's
        /// Android Init sets up its popup platform with them.
        /// </summary>
        public static bool Initialized { get; private set; }
        /// <summary>Android start-up call (activity and bundle are the Android ones).</summary>
        public static void Init(object activity, object bundle = null) => Initialized = true;

        /// <summary>The back key: the top popup gets it (and is closed unless it keeps it); with no popup, backPressedHandler runs.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top != null)
            {
                // The removal is finished with Wait before returning, where the library hands the
                // pop to the main thread and returns at once.
                if (!top.SendBackButtonPressed()) PopupNavigation.Instance.RemovePageAsync(top).Wait();
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
