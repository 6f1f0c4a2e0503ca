/*
 * Switches the app's culture: it builds a Java locale from the given culture name, makes it the
 * JVM default, and pushes it into the application's resource configuration so later resource
 * lookups use it.
 */
using Android.App;
using weldeLix.Services.Language;


[assembly: Xamarin.Forms.Dependency(typeof(weldeLix.Droid.Services.Language.AndroidLanguageManager))]
namespace weldeLix.Droid.Services.Language
{
    public class AndroidLanguageManager : ILanguageChanger
    {
        public void ChangeLanguage(string cultureName)
        {
            var locale = new Java.Util.Locale(cultureName);
            Java.Util.Locale.Default = locale;
            using (var config = new Android.Content.Res.Configuration { Locale = locale })
            {
                Application.Context.Resources.UpdateConfiguration(config, Application.Context.Resources.DisplayMetrics);
            }
        }
    }
}
