// Issue 6: the app starts from its Android head and a user logs in (each job from the start, through the launcher).
using System.Linq;
using System.Threading.Tasks;
using SmartCheck.Droid;
using SmartCheck.Features.Login;
using Xamarin.Forms;
using Xunit;
using static SmartCheck.Tests.App.AppHarness;

namespace SmartCheck.Tests.App
{
    [Collection("App")]
    public class StartAndLoginTests
    {
        [Fact]
        public Task Start_runs_the_splash_then_the_main_activity_and_shows_the_login_page() => Run(Start);

        static async Task Start()
        {
            var activity = await StartAsync();

            Assert.IsType<MainActivity>(activity);
            Assert.Equal(new[] { typeof(MainActivity) }, AndroidHost.Launcher.Activities.Select(a => a.GetType()));
            Assert.IsType<SmartCheck.App>(Application.Current);
            Assert.IsType<NavigationPage>(Application.Current.MainPage);
            Assert.IsType<LoginView>(OnScreen);
        }
    }
}
