/*
 * Passes culture names to the platform ILanguageChanger, resolved once from DependencyService when
 * the singleton is first used; the switching itself happens in that platform service.
 */
using Xamarin.Forms;
namespace weldeLix.Services.Language {
    public class CurrentLanguageManager {
        static CurrentLanguageManager() {
            Instance = new CurrentLanguageManager();
        }

        public static CurrentLanguageManager Instance { get; }

        private readonly ILanguageChanger languageChanger;

        private CurrentLanguageManager() {

            this.languageChanger = DependencyService.Get<ILanguageChanger>();
        }

        public void ChangeLanguage(string culturename) {
            this.languageChanger.ChangeLanguage(culturename);
        }
    }
}
