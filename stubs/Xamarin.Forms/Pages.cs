// Stand-in for Xamarin.Forms Application, Page (lifecycle, back button, dialogs), ContentPage,
// NavigationPage, FlyoutPage and the PlatformConfiguration calls. Dialogs are recorded in
// Page.Dialogs and answered by Page.DialogHandler (set by a test or driver); with no handler the
// answer is the cancel one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    public interface IResourcesProvider
    {
        bool IsResourcesCreated { get; }
        ResourceDictionary Resources { get; set; }
    }
}

namespace Xamarin.Forms
{
    public class Application : Element, IResourcesProvider
    {
        static Application current;
        public static Application Current { get => current; set => current = value; }
        internal readonly List<Page> ModalStack = new List<Page>();
        Page mainPage;
        ResourceDictionary resources;

        public Application() { current = this; }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                // A null value is accepted and leaves no main page, whereas Xamarin.Forms throws
                // ArgumentNullException for null.
                if (value == mainPage) return;
                var old = mainPage;
                var top = ModalStack.LastOrDefault() ?? old;
                foreach (var m in ModalStack.ToList()) RemoveLogical(m);
                ModalStack.Clear();
                top?.SendDisappearing();
                if (old != null) RemoveLogical(old);
                OnPropertyChanging();
                mainPage = value;
                if (value != null) { AddLogical(value); value.SendAppearing(); }
                OnPropertyChanged();
            }
        }

        public ResourceDictionary Resources { get => resources ??= new ResourceDictionary(); set => resources = value; }
        public bool IsResourcesCreated => resources != null;
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        /// <summary>
        /// This returns a finished task without storing Properties anywhere, so values do not
        /// outlive the process; Xamarin.Forms writes them to the app's storage.
        /// </summary>
        public Task SavePropertiesAsync() => Task.CompletedTask;

        /// <summary>The page on screen: the top modal page, else the main page, drilled into its current child page.</summary>
        public Page VisiblePage
        {
            get
            {
                var p = ModalStack.LastOrDefault() ?? mainPage;
                for (var next = p?.ShownChild; next != null; next = next.ShownChild) p = next;
                return p;
            }
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        public void SendStart() => OnStart();
        public void SendSleep() { OnSleep(); VisiblePage?.SendDisappearing(); }
        public void SendResume() { OnResume(); (ModalStack.LastOrDefault() ?? mainPage)?.SendAppearing(); }
    }

    /// <summary>One dialog a page showed: what it asked, and the answer it got.</summary>
    public sealed class Dialog
    {
        public Page Page { get; internal set; }
        public bool IsActionSheet { get; internal set; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public string Accept { get; internal set; }
        public string Cancel { get; internal set; }
        public string Destruction { get; internal set; }
        public string[] Buttons { get; internal set; } = new string[0];
        /// <summary>For an alert: true (accept) or false (cancel); for an action sheet: the button text.</summary>
        public object Answer { get; internal set; }
        public override string ToString() => $"{(IsActionSheet ? "ActionSheet" : "Alert")} '{Title}': {Message}";
    }

    public class Page : VisualElement, ILayout
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Of<Page, string>("Title");
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Of<Page, ImageSource>("IconImageSource");
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Of<Page, ImageSource>("BackgroundImageSource");
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Of<Page, bool>("IsBusy");
        public static readonly BindableProperty PaddingProperty = BindableProperty.Of<Page, Thickness>("Padding");
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();

        public event EventHandler Appearing, Disappearing;
        public event EventHandler LayoutChanged;
        bool appeared;
        public bool HasAppeared => appeared;

        /// <summary>The child page shown inside this one (a navigation stack's top, a shell's current page...).</summary>
        internal virtual Page ShownChild => null;

        public void SendAppearing()
        {
            if (appeared) return;
            appeared = true;
            BeforeAppearing();
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            ShownChild?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!appeared) return;
            appeared = false;
            ShownChild?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        internal virtual void BeforeAppearing() { }
        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => ShownChild?.SendBackButtonPressed() ?? false;
        /// <summary>The phone's back key on this page; true when the page handled it.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();
        /// <summary>
        /// The body is empty and no layout pass runs, whereas in Xamarin.Forms this lays out the
        /// page's children again.
        /// </summary>
        public void ForceLayout() { }

        static readonly List<Dialog> dialogs = new List<Dialog>();
        /// <summary>Every dialog shown so far, oldest first.</summary>
        public static IReadOnlyList<Dialog> Dialogs { get { lock (dialogs) return dialogs.ToList(); } }
        /// <summary>Answers each dialog as it is shown: return a bool for an alert, a button text for an action sheet.</summary>
        public static Func<Dialog, object> DialogHandler { get; set; }
        public static event Action<Dialog> DialogShown;

        Dialog Show(Dialog d)
        {
            d.Page = this;
            var handler = DialogHandler;
            object answer = handler?.Invoke(d);
            // No user is asked; the handler's answer is used at once. For an alert, a handler
            // returning true with Accept "OK" gives true, while true with Accept null, any
            // non-bool answer, or no handler gives false. For an action sheet, any non-string
            // answer gives the Cancel text.
            d.Answer = d.IsActionSheet ? (answer as string ?? d.Cancel) : (object)(answer is bool b && b && d.Accept != null);
            lock (dialogs) dialogs.Add(d);
            DialogShown?.Invoke(d);
            return d;
        }

        public Task DisplayAlert(string title, string message, string cancel) =>
            Task.FromResult(Show(new Dialog { Title = title, Message = message, Cancel = cancel }));

        /// <summary>
        /// The task is already complete on return, whereas in Xamarin.Forms it finishes only when
        /// the user dismisses the dialog.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            Task.FromResult((bool)Show(new Dialog { Title = title, Message = message, Accept = accept, Cancel = cancel }).Answer);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) =>
            Task.FromResult((string)Show(new Dialog { IsActionSheet = true, Title = title, Cancel = cancel, Destruction = destruction, Buttons = buttons ?? new string[0] }).Answer);

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformConfig<T, Page>(this);
    }

    public interface ILayout { event EventHandler LayoutChanged; }

    public class ToolbarItem : Element
    {
        public string Text { get; set; }
        public System.Windows.Input.ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public ImageSource IconImageSource { get; set; }
        /// <summary>
        /// Nothing here raises Clicked or runs Command, whereas in Xamarin.Forms a tap on the
        /// toolbar item does both.
        /// </summary>
        public event EventHandler Clicked;
    }

    public class TemplatedPage : Page { }

    [ContentProperty("Content")]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = ContentSlot.Create<ContentPage>();
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(Page), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(Page), null);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Of<NavigationPage, Color>("BarTextColor", Color.Default);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Of<NavigationPage, Color>("BarBackgroundColor", Color.Default);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static void SetTitleView(BindableObject page, View value) => page.SetValue(TitleViewProperty, value);
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }

        internal readonly List<Page> Stack = new List<Page>();
        public event EventHandler<NavigationEventArgs> Pushed, Popped, PoppedToRoot;

        public NavigationPage() { Navigation = new NavigationProxy(this); }
        public NavigationPage(Page root) : this() { PushCore(root); }

        public Page CurrentPage => Stack.LastOrDefault();
        public Page RootPage => Stack.FirstOrDefault();
        internal override Page ShownChild => CurrentPage;

        internal void PushCore(Page page)
        {
            // Only a page already in this stack is refused. Xamarin.Forms refuses any page that
            // already has a parent, with this same message.
            if (Stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            var before = CurrentPage;
            if (HasAppeared) before?.SendDisappearing();
            Stack.Add(page); AddLogical(page);
            if (HasAppeared) page.SendAppearing();
            Pushed?.Invoke(this, new NavigationEventArgs(page));
        }

        internal Page PopCore()
        {
            if (Stack.Count <= 1) return null;
            var page = CurrentPage;
            if (HasAppeared) page.SendDisappearing();
            Stack.Remove(page); RemoveLogical(page);
            if (HasAppeared) CurrentPage.SendAppearing();
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return page;
        }

        internal void InsertBefore(Page page, Page before)
        {
            int i = Stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            // There is no check that page is null or already in the stack. Xamarin.Forms throws
            // ArgumentNullException or ArgumentException for those cases.
            Stack.Insert(i, page); AddLogical(page);
        }

        internal void RemoveCore(Page page)
        {
            if (page == CurrentPage) { PopCore(); return; }
            if (Stack.Remove(page)) RemoveLogical(page);
        }

        public Task<Page> PopAsync() => Navigation.PopAsync();
        public Task PushAsync(Page page) => Navigation.PushAsync(page);
        public Task PopToRootAsync() => Navigation.PopToRootAsync();

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            if (Stack.Count > 1) { PopCore(); return true; }
            return false;
        }
    }

    public enum FlyoutLayoutBehavior { Default, Split, SplitOnLandscape, SplitOnPortrait, Popover }

    public class FlyoutPage : Page
    {
        Page flyout, detail;
        /// <summary>
        /// A null page or one with no Title is accepted here, whereas Xamarin.Forms throws for a
        /// null Flyout or one whose Title is not set.
        /// </summary>
        public Page Flyout { get => flyout; set { RemoveLogical(flyout); flyout = value; AddLogical(value); } }
        public Page Detail
        {
            get => detail;
            set
            {
                if (HasAppeared) detail?.SendDisappearing();
                RemoveLogical(detail); detail = value; AddLogical(value);
                if (HasAppeared) value?.SendAppearing();
            }
        }
        /// <summary>
        /// This is a plain property, so setting it raises no change notification, whereas in
        /// Xamarin.Forms IsPresented is a bindable property.
        /// </summary>
        public bool IsPresented { get; set; }
        public bool IsGestureEnabled { get; set; } = true;
        public FlyoutLayoutBehavior FlyoutLayoutBehavior { get; set; }
        internal override Page ShownChild => detail;
    }

    public interface IConfigPlatform { }
    public interface IElementConfiguration<out TElement> where TElement : Element { IPlatformElementConfiguration<T, TElement> On<T>() where T : IConfigPlatform; }
    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element { TElement Element { get; } }
    sealed class PlatformConfig<TP, TE> : IPlatformElementConfiguration<TP, TE> where TP : IConfigPlatform where TE : Element
    {
        public PlatformConfig(TE element) { Element = element; }
        public TE Element { get; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform { }
    public sealed class Android : IConfigPlatform { }

    namespace iOSSpecific
    {
        public static class Page
        {
            public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page), false);
            public static IPlatformElementConfiguration<iOS, Xamarin.Forms.Page> SetUseSafeArea(this IPlatformElementConfiguration<iOS, Xamarin.Forms.Page> config, bool value)
            { config.Element.SetValue(UseSafeAreaProperty, value); return config; }
        }
    }

    namespace AndroidSpecific { public static class Application { } }
}
