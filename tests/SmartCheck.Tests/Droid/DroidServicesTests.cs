// 003's Android services doing weldeLix's jobs: each job reaches them through DependencyService
// (their [assembly: Dependency] lines), on the Mono.Android stand-in with the head's AndroidManifest.xml.
using System;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using weldeLix.Services.AppVersion;
using weldeLix.Services.DatabaseConnection;
using weldeLix.Services.FileStorage;
using weldeLix.Services.InternetConnection;
using weldeLix.Services.Language;
using Xunit;

namespace SmartCheck.Tests.Droid
{
    /// <summary>They switch the phone's network and locale: run alone, after the others.</summary>
    [CollectionDefinition("Droid", DisableParallelization = true)] public class DroidCollection { }

    [Collection("Droid")]
    public class DroidServicesTests
    {
        public class Row { [PrimaryKey] public int Id { get; set; } public string Name { get; set; } }

        /// <summary>Before any test: one data folder for this run (unless SMARTCHECK_DATA names one), and
        /// weldeLix.Droid loaded, as the phone loads the app's assemblies, so DependencyService sees its lines.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SMARTCHECK_DATA")))
                Environment.SetEnvironmentVariable("SMARTCHECK_DATA", Path.Combine(Path.GetTempPath(), "smartcheck-" + Guid.NewGuid().ToString("N")));
            System.Reflection.Assembly.Load("weldeLix.Droid");
        }

        [Fact]
        public async Task Database_opens_in_the_data_folder()
        {
            await DatabaseManager.CreateTableIfNotExists("droid.db", typeof(Row));
            await DatabaseManager.InsertAsync("droid.db", new Row { Id = 1, Name = "uno" });
            Assert.Equal("uno", (await DatabaseManager.GetAllAsync<Row>("droid.db"))[0].Name);
            Assert.True(File.Exists(Path.Combine(Environment.GetEnvironmentVariable("SMARTCHECK_DATA"), "droid.db")));
        }

        [Fact]
        public async Task Files_are_written_encrypted()
        {
            await FileManager.Instance.WriteStringToFile("secreto", "droid.gd");
            Assert.DoesNotContain("secreto", File.ReadAllText(FileManager.Instance.GetPlatformFilePath("droid.gd")));
            Assert.Equal("secreto", (await FileManager.Instance.ReadAsString("droid.gd")).Trim());
            await Assert.ThrowsAnyAsync<Exception>(() => FileManager.Instance.ReadAsString("missing.gd"));
        }

        [Fact]
        public void Version_comes_from_the_manifest()
        {
            Assert.Equal(("1.0", "1", "com.smartcheck.android"),
                (AppVersionManager.Instance.AppVersion, AppVersionManager.Instance.AppBuild, AppVersionManager.Instance.AppName));
        }

        [Fact]
        public void Connection_follows_the_network()
        {
            bool? heard = null;
            InternetConnectionManager.OnConnectionChanged listener = c => heard = c;
            InternetConnectionManager.Instance.OnConnectionChangedEvent += listener;
            try
            {
                Assert.True(InternetConnectionManager.Instance.Connected);
                AndroidHost.Phone.Online = false;
                Assert.Equal((false, false), (InternetConnectionManager.Instance.Connected, heard));
            }
            finally
            {
                AndroidHost.Phone.Online = true;
                InternetConnectionManager.Instance.OnConnectionChangedEvent -= listener;
            }
            Assert.True(InternetConnectionManager.Instance.Connected);
        }

        [Fact]
        public void Language_change_sets_the_locale()
        {
            CurrentLanguageManager.Instance.ChangeLanguage("es-ES");
            Assert.Equal("es_ES", Android.App.Application.Context.Resources.Configuration.Locale.ToString());
        }
    }
}
