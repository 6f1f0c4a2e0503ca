// Stand-in for Xamarin.Forms Shell: items -> sections (Tab) -> contents with routes, pages made from
// ContentTemplate on first visit, absolute GoToAsync("//item/section/content") (and ".."),
// OnNavigating/OnNavigated with Cancel, CurrentState.Location, the attached Shell.* properties,
// and appearing/disappearing of the pages it shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public enum ShellNavigationSource { Unknown, Push, Pop, PopToRoot, Insert, Remove, ShellItemChanged, ShellSectionChanged, ShellContentChanged }

    public class ShellNavigationState
    {
        public ShellNavigationState(string location) { Location = new Uri(location, UriKind.RelativeOrAbsolute); }
        public ShellNavigationState(Uri location) { Location = location; }
        public Uri Location { get; }
        public static implicit operator ShellNavigationState(string value) => new ShellNavigationState(value);
        public static implicit operator ShellNavigationState(Uri uri) => new ShellNavigationState(uri);
        public override string ToString() => Location?.OriginalString;
    }

    public class ShellNavigatingEventArgs : EventArgs
    {
        public ShellNavigatingEventArgs(ShellNavigationState current, ShellNavigationState target, ShellNavigationSource source, bool canCancel)
        { Current = current; Target = target; Source = source; CanCancel = canCancel; }
        public ShellNavigationState Current { get; } public ShellNavigationState Target { get; }
        public ShellNavigationSource Source { get; } public bool CanCancel { get; }
        public bool Cancelled { get; private set; }
        public bool Cancel() { if (!CanCancel) return false; Cancelled = true; return true; }
    }

    public class ShellNavigatedEventArgs : EventArgs
    {
        public ShellNavigatedEventArgs(ShellNavigationState previous, ShellNavigationState current, ShellNavigationSource source)
        { Previous = previous; Current = current; Source = source; }
        public ShellNavigationState Previous { get; } public ShellNavigationState Current { get; } public ShellNavigationSource Source { get; }
    }

    public class BaseShellItem : NavigableElement
    {
        static int implicitCount;
        public static readonly BindableProperty TitleProperty = BindableProperty.Of<BaseShellItem, string>("Title");
        public static readonly BindableProperty IconProperty = BindableProperty.Of<BaseShellItem, ImageSource>("Icon");
        public static readonly BindableProperty FlyoutIconProperty = BindableProperty.Of<BaseShellItem, ImageSource>("FlyoutIcon");
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Of<BaseShellItem, bool>("IsEnabled", true);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Of<BaseShellItem, bool>("IsVisible", true);
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource Icon { get => (ImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public ImageSource FlyoutIcon { get => (ImageSource)GetValue(FlyoutIconProperty); set => SetValue(FlyoutIconProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool FlyoutItemIsVisible { get => (bool)GetValue(Shell.FlyoutItemIsVisibleProperty); set => SetValue(Shell.FlyoutItemIsVisibleProperty, value); }

        string route;
        internal bool IsImplicitRoute => route == null;
        public string Route { get => route ?? (route0 ??= "D_FAULT_" + GetType().Name + ++implicitCount); set => route = value; }
        string route0;
    }

    public class ShellGroupItem : BaseShellItem { public FlyoutDisplayOptions FlyoutDisplayOptions { get; set; } }

    [ContentProperty("Items")]
    public class ShellItem : ShellGroupItem
    {
        public IList<ShellSection> Items { get; }
        public ShellSection CurrentItem { get; set; }
        public ShellItem() { Items = new OwnedCollection<ShellSection>(s => { AddLogical(s); CurrentItem ??= s; }, RemoveLogical); }
        public static implicit operator ShellItem(ShellSection section) { var i = new ShellItem(); i.Items.Add(section); return i; }
        public static implicit operator ShellItem(ShellContent content) => (ShellSection)content;
        public static implicit operator ShellItem(TemplatedPage page) => (ShellSection)(ShellContent)page;
    }

    public class FlyoutItem : ShellItem { }
    public class TabBar : ShellItem { }

    [ContentProperty("Items")]
    public class ShellSection : ShellGroupItem, INavigationHost
    {
        public IList<ShellContent> Items { get; }
        public ShellContent CurrentItem { get; set; }
        internal readonly List<Page> Pushed = new List<Page>();
        public ShellSection() { Items = new OwnedCollection<ShellContent>(c => { AddLogical(c); CurrentItem ??= c; }, RemoveLogical); }
        public static implicit operator ShellSection(ShellContent content) { var s = new ShellSection(); s.Items.Add(content); return s; }
        public static implicit operator ShellSection(TemplatedPage page) => (ShellContent)page;

        bool Shown => (Parent?.Parent as Shell)?.HasAppeared == true && Parent is ShellItem i && i.CurrentItem == this && ((Shell)i.Parent).CurrentItem == i;
        internal Page Top => Pushed.LastOrDefault() ?? CurrentItem?.Page;
        public IReadOnlyList<Page> Stack => new[] { CurrentItem?.Page }.Concat(Pushed).ToList();
        IReadOnlyList<Page> INavigationHost.Pages => Stack;
        /// <summary>
        /// A push raises no Navigating or Navigated and cannot be cancelled, whereas a push inside
        /// a Xamarin.Forms Shell raises both with the Push source.
        /// </summary>
        void INavigationHost.Push(Page page)
        {
            var before = Top; bool shown = Shown;
            if (shown) before?.SendDisappearing();
            Pushed.Add(page); AddLogical(page);
            if (shown) page.SendAppearing();
        }
        Page INavigationHost.Pop()
        {
            if (Pushed.Count == 0) return null;
            var page = Pushed.Last(); bool shown = Shown;
            if (shown) page.SendDisappearing();
            Pushed.Remove(page); RemoveLogical(page);
            if (shown) Top?.SendAppearing();
            return page;
        }
        void INavigationHost.InsertBefore(Page page, Page before) { Pushed.Insert(Math.Max(0, Pushed.IndexOf(before)), page); AddLogical(page); }
        void INavigationHost.Remove(Page page) { if (page == Top) ((INavigationHost)this).Pop(); else if (Pushed.Remove(page)) RemoveLogical(page); }
    }

    public class Tab : ShellSection { }

    [ContentProperty("Content")]
    public class ShellContent : BaseShellItem
    {
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Of<ShellContent, DataTemplate>("ContentTemplate");
        public static readonly BindableProperty ContentProperty = BindableProperty.Of<ShellContent, object>("Content");
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        Page page;
        /// <summary>The content's page, made from ContentTemplate the first time it is shown.</summary>
        internal Page Page
        {
            get
            {
                if (page != null) return page;
                page = Content as Page ?? ContentTemplate?.CreateContent() as Page;
                if (page != null) AddLogical(page);
                return page;
            }
        }
        public static implicit operator ShellContent(TemplatedPage page) => new ShellContent { Content = page };
    }

    [ContentProperty("Items")]
    public class Shell : Page
    {
        public static readonly BindableProperty FlyoutBehaviorProperty = BindableProperty.CreateAttached("FlyoutBehavior", typeof(FlyoutBehavior), typeof(Shell), FlyoutBehavior.Flyout);
        public static readonly BindableProperty TabBarIsVisibleProperty = BindableProperty.CreateAttached("TabBarIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty NavBarIsVisibleProperty = BindableProperty.CreateAttached("NavBarIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty NavBarHasShadowProperty = BindableProperty.CreateAttached("NavBarHasShadow", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(Shell), null);
        public static readonly BindableProperty FlyoutItemIsVisibleProperty = BindableProperty.CreateAttached("FlyoutItemIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly new BindableProperty BackgroundColorProperty = BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(Shell), Color.Default);
        public static readonly BindableProperty TitleColorProperty = BindableProperty.CreateAttached("TitleColor", typeof(Color), typeof(Shell), Color.Default);
        public static readonly BindableProperty UnselectedColorProperty = BindableProperty.CreateAttached("UnselectedColor", typeof(Color), typeof(Shell), Color.Default);
        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.CreateAttached("ForegroundColor", typeof(Color), typeof(Shell), Color.Default);
        public static readonly BindableProperty DisabledColorProperty = BindableProperty.CreateAttached("DisabledColor", typeof(Color), typeof(Shell), Color.Default);
        public static readonly BindableProperty TabBarBackgroundColorProperty = BindableProperty.CreateAttached("TabBarBackgroundColor", typeof(Color), typeof(Shell), Color.Default);
        public static FlyoutBehavior GetFlyoutBehavior(BindableObject o) => (FlyoutBehavior)o.GetValue(FlyoutBehaviorProperty);
        public static void SetFlyoutBehavior(BindableObject o, FlyoutBehavior v) => o.SetValue(FlyoutBehaviorProperty, v);
        public static void SetTabBarIsVisible(BindableObject o, bool v) => o.SetValue(TabBarIsVisibleProperty, v);
        public static void SetNavBarIsVisible(BindableObject o, bool v) => o.SetValue(NavBarIsVisibleProperty, v);
        public static View GetTitleView(BindableObject o) => (View)o.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject o, View v) => o.SetValue(TitleViewProperty, v);
        public static void SetBackgroundColor(BindableObject o, Color v) => o.SetValue(BackgroundColorProperty, v);

        public static readonly BindableProperty FlyoutIsPresentedProperty = BindableProperty.Of<Shell, bool>("FlyoutIsPresented", false, BindingMode.TwoWay);
        public static readonly BindableProperty FlyoutBackgroundColorProperty = BindableProperty.Of<Shell, Color>("FlyoutBackgroundColor", Color.Default);
        public static readonly BindableProperty FlyoutBackdropProperty = BindableProperty.Of<Shell, Brush>("FlyoutBackdrop");
        public static readonly BindableProperty FlyoutIconProperty = BindableProperty.Of<Shell, ImageSource>("FlyoutIcon");
        public static readonly BindableProperty FlyoutWidthProperty = BindableProperty.Of<Shell, double>("FlyoutWidth", -1d);
        public static readonly BindableProperty FlyoutHeaderProperty = BindableProperty.Of<Shell, object>("FlyoutHeader", null, BindingMode.OneWay,
            (b, o, n) => { var s = (Shell)b; s.RemoveLogical(o as Element); s.AddLogical(n as Element); });
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Of<Shell, DataTemplate>("ItemTemplate");
        public static readonly BindableProperty MenuItemTemplateProperty = BindableProperty.Of<Shell, DataTemplate>("MenuItemTemplate");
        public bool FlyoutIsPresented { get => (bool)GetValue(FlyoutIsPresentedProperty); set => SetValue(FlyoutIsPresentedProperty, value); }
        public FlyoutBehavior FlyoutBehavior { get => (FlyoutBehavior)GetValue(FlyoutBehaviorProperty); set => SetValue(FlyoutBehaviorProperty, value); }
        public Color FlyoutBackgroundColor { get => (Color)GetValue(FlyoutBackgroundColorProperty); set => SetValue(FlyoutBackgroundColorProperty, value); }
        public Brush FlyoutBackdrop { get => (Brush)GetValue(FlyoutBackdropProperty); set => SetValue(FlyoutBackdropProperty, value); }
        public ImageSource FlyoutIcon { get => (ImageSource)GetValue(FlyoutIconProperty); set => SetValue(FlyoutIconProperty, value); }
        public double FlyoutWidth { get => (double)GetValue(FlyoutWidthProperty); set => SetValue(FlyoutWidthProperty, value); }
        public object FlyoutHeader { get => GetValue(FlyoutHeaderProperty); set => SetValue(FlyoutHeaderProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate MenuItemTemplate { get => (DataTemplate)GetValue(MenuItemTemplateProperty); set => SetValue(MenuItemTemplateProperty, value); }

        public static Shell Current => Application.Current?.MainPage as Shell;
        public IList<ShellItem> Items { get; }
        /// <summary>
        /// The setter is private, so CurrentItem changes only through GoToAsync or when the first
        /// item is added; in Xamarin.Forms CurrentItem can be set directly.
        /// </summary>
        public ShellItem CurrentItem { get; private set; }
        public event EventHandler<ShellNavigatingEventArgs> Navigating;
        public event EventHandler<ShellNavigatedEventArgs> Navigated;

        public Shell() { Items = new OwnedCollection<ShellItem>(i => { AddLogical(i); CurrentItem ??= i; }, RemoveLogical); }

        public Page CurrentPage => CurrentItem?.CurrentItem?.Top;
        internal override Page ShownChild => CurrentPage;
        public ShellNavigationState CurrentState => new ShellNavigationState(Location(CurrentItem, CurrentItem?.CurrentItem, CurrentItem?.CurrentItem?.CurrentItem));

        static string Location(ShellItem i, ShellSection s, ShellContent c) =>
            i == null ? "" : "//" + string.Join("/", new BaseShellItem[] { i, s, c }.Where(x => x != null && !x.IsImplicitRoute).Select(x => x.Route));

        public Task GoToAsync(ShellNavigationState state) => GoToAsync(state, true);

        /// <summary>
        /// The animate flag is ignored, and the returned task is already complete on return.
        /// </summary>
        public Task GoToAsync(ShellNavigationState state, bool animate)
        {
            var route = state.Location.OriginalString;
            // ".." pops the current section's top page without raising Navigating or Navigated and
            // without a chance to cancel; with nothing pushed, nothing happens. Xamarin.Forms
            // raises both events for it with the Pop source.
            if (route == "..") { ((INavigationHost)CurrentItem?.CurrentItem)?.Pop(); return Task.CompletedTask; }
            // Relative and registered routes are refused here, whereas Xamarin.Forms resolves them
            // as well as absolute ones.
            if (!route.StartsWith("//")) throw new NotSupportedException("Only absolute routes (//item/section/content) are supported: " + route);
            // Query strings are not split off, so a route such as "//a?x=1" looks for a route
            // named "a?x=1" and fails. Xamarin.Forms instead passes query parameters to the target
            // page.
            var seg = route.Substring(2).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (!Resolve(seg, out var item, out var section, out var content))
                throw new ArgumentException($"unable to figure out route for: {route}", nameof(state));

            var source = item != CurrentItem ? ShellNavigationSource.ShellItemChanged : section != CurrentItem.CurrentItem ? ShellNavigationSource.ShellSectionChanged
                : content != section.CurrentItem ? ShellNavigationSource.ShellContentChanged : ShellNavigationSource.Unknown;
            var previous = CurrentState;
            var args = new ShellNavigatingEventArgs(CurrentItem == null ? null : previous, new ShellNavigationState(Location(item, section, content)), source, true);
            OnNavigating(args);
            if (args.Cancelled) return Task.CompletedTask;

            var oldPage = CurrentPage;
            CurrentItem = item; item.CurrentItem = section; section.CurrentItem = content;
            while (section.Pushed.Count > 0) ((INavigationHost)section).Pop();
            var newPage = CurrentPage;
            if (HasAppeared && oldPage != newPage) { oldPage?.SendDisappearing(); newPage?.SendAppearing(); }
            OnPropertyChanged(nameof(CurrentItem));
            OnPropertyChanged(nameof(CurrentState));
            OnNavigated(new ShellNavigatedEventArgs(previous, CurrentState, source));
            return Task.CompletedTask;
        }

        bool Resolve(string[] seg, out ShellItem item, out ShellSection section, out ShellContent content)
        {
            item = null; section = null; content = null;
            // every (item, section, content) path; the route's segments must match its routes in order, skipping levels
            foreach (var i in Items)
                foreach (var s in i.Items)
                    foreach (var c in s.Items)
                    {
                        var chain = new BaseShellItem[] { i, s, c };
                        int k = 0;
                        foreach (var level in chain) if (k < seg.Length && level.Route == seg[k]) k++;
                        if (k == seg.Length && seg.Length > 0 && chain.Any(x => x.Route == seg[seg.Length - 1]))
                        {
                            // a route naming a section leads to the section's current content
                            if (seg[seg.Length - 1] != c.Route && s.Route == seg[seg.Length - 1] && s.CurrentItem != c) continue;
                            if (seg[seg.Length - 1] == i.Route && i.CurrentItem != s) continue;
                            item = i; section = s; content = c; return true;
                        }
                    }
            return false;
        }

        bool started;
        internal override void BeforeAppearing()
        {
            if (started || CurrentItem == null) return;
            started = true;   // the first item is shown: as XF, this is a navigation from nowhere
            OnNavigating(new ShellNavigatingEventArgs(null, CurrentState, ShellNavigationSource.ShellItemChanged, false));
            OnNavigated(new ShellNavigatedEventArgs(null, CurrentState, ShellNavigationSource.ShellItemChanged));
        }

        protected virtual void OnNavigating(ShellNavigatingEventArgs args) => Navigating?.Invoke(this, args);
        protected virtual void OnNavigated(ShellNavigatedEventArgs args) => Navigated?.Invoke(this, args);

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            var s = CurrentItem?.CurrentItem;
            if (s != null && s.Pushed.Count > 0) { ((INavigationHost)s).Pop(); return true; }
            return false;
        }
    }
}
