namespace weldeLix.Services.Language {
    /// <summary>
    /// Platform: changes the app's culture (implemented on Android by weldeLix.Droid)
    /// </summary>
    public interface ILanguageChanger {
        /// <summary>
        /// On Android this also sets the process default locale.
        /// </summary>
        void ChangeLanguage(string cultureName);
    }
}
