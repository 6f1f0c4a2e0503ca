using Xamarin.Forms;

namespace weldeLix.Services.Navigation
{
  public class NavigationManager
  {
    static NavigationManager()
    {
      Instance = new NavigationManager();
    }

    private NavigationManager()
    {
    }

    public static NavigationManager Instance { get; }

    #region Setters
    /// <summary>
    /// Set a default Navigation for any page
    /// </summary>
    /// <param name="navigation"></param>
    public void SetNavigation(INavigation navigation)
    {
      _navigation = navigation;
    }

    private INavigation _navigation;

    public INavigation GetNavigation()
    {
      if (_navigation != null)
        return _navigation;
      throw new System.Exception("SetNavigation must be called before GetNavigation");
    }

    /// <summary>
    /// Changes the Root Page on the App, wraps it on a NavigationPage if its not a NavigationPage type
    /// </summary>
    /// <param name="page"></param>
    public void SetRootPage(Page page)
    {
      // Pages that are not a NavigationPage are wrapped so pushes have a stack to use. The bar is
      // hidden on the inner page, so the new root shows no navigation bar.
      if (!(page is NavigationPage))
      {
        NavigationPage.SetHasNavigationBar(page, false);
        page = new NavigationPage(page);
      }
      // Navigation is taken after wrapping, so GetNavigation returns the stack of the new root and
      // not that of the bare page.
      SetNavigation(page.Navigation);
      Application.Current.MainPage = page;
    }

    #endregion Setters

  }
}
