namespace SmartCheck.Localization
{
    // This static bridge class provides an easy way to obtain resx string resources
    // from outside the assembly in which the resx itself is defined. Simply
    // call AppResourcesBridge.GetStringResource(name) to do so.
    public static class AppResourcesBridge
    {
        public static string GetStringResource(string name)
        {
            // Only an exception leaves this empty string; an unknown name makes GetString return
            // null.
            string resource = "";

            // Every exception here is swallowed.
            try
            {
                resource = AppResources.ResourceManager.GetString(name);
            }
            catch
            {
            }

            return resource;
        }
    }
}
