// Stand-in for Xamarin.Forms INavigation: each element's Navigation works on the navigation stack
// that holds it (its NavigationPage, or the Shell section it is in) and on the application's modal
// stack; pages appear and disappear as they come to the top or leave it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        void InsertPageBefore(Page page, Page before);
        void RemovePage(Page page);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
    }

    /// <summary>A page stack that Navigation pushes onto: a NavigationPage or a Shell section.</summary>
    internal interface INavigationHost
    {
        IReadOnlyList<Page> Pages { get; }
        void Push(Page page);
        Page Pop();
        void InsertBefore(Page page, Page before);
        void Remove(Page page);
    }

    internal sealed class NavigationProxy : INavigation
    {
        readonly Element owner;
        public NavigationProxy(Element owner) { this.owner = owner; }

        INavigationHost Host
        {
            get
            {
                for (var e = owner; e != null; e = e.Parent)
                {
                    if (e is NavigationPage np) return new NavPageHost(np);
                    if (e is Shell sh) return sh.CurrentItem?.CurrentItem;
                    if (e is ShellSection ss) return ss;
                }
                var app = Application.Current;
                var root = app?.ModalStack.LastOrDefault() ?? app?.MainPage;
                if (root is NavigationPage rnp && owner == app) return new NavPageHost(rnp);
                return null;
            }
        }

        INavigationHost Required => Host ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        public IReadOnlyList<Page> NavigationStack => Host?.Pages ?? (owner is Page p ? new[] { p } : new Page[0]);
        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack.ToList() ?? new List<Page>();

        public void InsertPageBefore(Page page, Page before) => Required.InsertBefore(page, before);
        public void RemovePage(Page page) => Required.Remove(page);
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => Task.FromResult(Required.Pop());
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated)
        {
            var h = Required;
            while (h.Pages.Count > 1) h.Pop();
            return Task.CompletedTask;
        }
        public Task PushAsync(Page page) => PushAsync(page, true);
        /// <summary>
        /// The animated flag is ignored, and the returned task is already complete. In
        /// Xamarin.Forms the push can animate, and the task finishes only when the push is done.
        /// </summary>
        public Task PushAsync(Page page, bool animated) { Required.Push(page); return Task.CompletedTask; }

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task PushModalAsync(Page page, bool animated)
        {
            // The old top page gets Disappearing and the new page gets Appearing at once, with
            // animated ignored, whereas in Xamarin.Forms the platform runs the modal transition.
            var app = Application.Current ?? throw new InvalidOperationException("No Application");
            (app.ModalStack.LastOrDefault() ?? app.MainPage)?.SendDisappearing();
            app.ModalStack.Add(page); app.AddLogical(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated)
        {
            var app = Application.Current;
            if (app == null || app.ModalStack.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = app.ModalStack.Last();
            page.SendDisappearing();
            app.ModalStack.RemoveAt(app.ModalStack.Count - 1); app.RemoveLogical(page);
            (app.ModalStack.LastOrDefault() ?? app.MainPage)?.SendAppearing();
            return Task.FromResult(page);
        }

        sealed class NavPageHost : INavigationHost
        {
            readonly NavigationPage np;
            public NavPageHost(NavigationPage np) { this.np = np; }
            public IReadOnlyList<Page> Pages => np.Stack.ToList();
            public void Push(Page page) => np.PushCore(page);
            public Page Pop() => np.PopCore();
            public void InsertBefore(Page page, Page before) => np.InsertBefore(page, before);
            public void Remove(Page page) => np.RemoveCore(page);
        }
    }
}
