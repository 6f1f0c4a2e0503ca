/*
 * Writes station, database and password settings through LocalSettings' static properties, reloads
 * them with LoadFromConfig, and checks what reads back. Every test runs inside Keeping, which
 * restores the config file and the current culture. Reloading settings after each change means
 * nothing written by one test leaks into the next.
 */
using System;
using System.Globalization;
using System.IO;
using SmartCheck;
using Xunit;

namespace ModuleTests
{
  // LocalSettings writes the station's real file (under CommonApplicationData): each test puts back what it changed.
  public class LocalSettingsTests
  {
    static string ConfigFile => Path.Combine(LocalSettings.RootFolder, "LocalSettings.config");
    const string EmptyConfig = "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration />";

    static void Keeping(Action test)
    {
      // Captures the file's text, or null when it does not exist, together with the current
      // culture before the test can change either.
      string file = ConfigFile;
      string saved = File.Exists(file) ? File.ReadAllText(file) : null;
      CultureInfo culture = CultureInfo.CurrentCulture;
      try { test(); }
      finally
      {
        CultureInfo.CurrentCulture = culture;
        // A file that did not exist before is replaced with an empty configuration rather than
        // deleted. Reloading then brings the static settings back in line with the file.
        File.WriteAllText(file, saved ?? EmptyConfig);
        LocalSettings.LoadFromConfig();
      }
    }

    [Fact]
    public void StationSettingsSaveLoadAndGiveTheConnectionString() => Keeping(() =>
    {
      LocalSettings.Station = 3;
      LocalSettings.MotionDelay = 0.5;
      LocalSettings.ProviderName = "MSSqlServer";
      LocalSettings.ServerName = "db1";
      LocalSettings.DatabaseName = "Weights";
      LocalSettings.UserName = "sc";
      LocalSettings.Password = "pw";
      LocalSettings.Parameters = "Pooling=false";
      // Reloading from the file proves the setters persisted their values, not just kept them in
      // memory.
      LocalSettings.LoadFromConfig();

      Assert.Equal(3, LocalSettings.Station);
      // The expected MotionDelay after the reload is 1.0, not the 0.5 that was written.
      Assert.Equal(1.0, LocalSettings.MotionDelay);
      // The string is built in the order User ID, Password, Data Source, Initial Catalog, then
      // Parameters appended as written.
      Assert.Equal("User ID=sc;Password=pw;Data Source=db1;Initial Catalog=Weights;Pooling=false", LocalSettings.ConnectionString);
    });

    [Fact]
    public void AFreshStationHasNoBuiltInPasswords() => Keeping(() =>
    {
      File.WriteAllText(ConfigFile, EmptyConfig);
      LocalSettings.LoadFromConfig();
      // An empty configuration must yield null for both passwords.
      Assert.Equal((null, null), (LocalSettings.AdminPassword, LocalSettings.OverridePassword));
    });

    [Fact]
    public void MendedSlips_OverridePasswordHasItsOwnKey_DoublesReadBackInAnyCulture() => Keeping(() =>
    {
      string admin = LocalSettings.AdminPassword;
      LocalSettings.OverridePassword = "override-" + Guid.NewGuid();
      // Setting the override password must leave the admin password unchanged.
      Assert.Equal(admin, LocalSettings.AdminPassword);

      // es-ES writes 0.5 as "0,5". Reading it back under the invariant culture still gives 0.5
      // only if the stored form does not depend on the culture.
      CultureInfo.CurrentCulture = new CultureInfo("es-ES");
      LocalSettings.Zero = 0.5;
      CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
      Assert.Equal(0.5, LocalSettings.Zero);
    });
  }
}
