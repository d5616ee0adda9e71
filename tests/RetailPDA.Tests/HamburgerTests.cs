/*
 * Checks the side menu's pages. A server address typed in Settings redirects the next login,
 * proved by starting a second server and reading its request log. About shows the unit ID, and
 * LaunchTest returns to the launch menu.
 */
using System.IO;
using Xamarin.Forms;
using Xunit;
using ZENVIVIO.RetailPDA.Views;

namespace RetailPDA.Tests
{
    public class HamburgerTests
    {
        [Fact]
        public void SettingsAddressIsUsedByTheNextLoginAfterLogOut()
        {
            using var app = new AppSession();
            var other = new WinRetailServer.Server { Log = new StringWriter() };
            // Port 0 leaves the choice of port to the system, and Start returns the port actually
            // bound, which is typed into Settings below.
            int port = other.Start(0);
            try
            {
                app.Do("menu");
                app.Do("tap Settings");
                app.WaitFor<SettingsPage>();
                app.Do("type 3 127.0.0.1");
                // Fields 3 and 5 of the settings page take the address and the port.
                app.Do("type 5 " + port);
                app.Do("tap Submit");
                app.WaitFor<HHULaunchListMenu>();

                app.Do("menu");
                app.Do("tap LogOut");
                app.WaitFor<LogoutPage>();
                app.Do("tap Logout User");
                app.WaitFor<LoginPageT>();
                app.Login("200", "2222");
                app.WaitFor<HHULaunchListMenu>();
                // The login request and its user name reaching the second server's log proves the
                // saved address was used.
                Assert.Contains("USERGET", other.Log.ToString());
                Assert.Contains("UserName=\"200\"", other.Log.ToString());
            }
            finally
            {
                // The extra server is stopped even when an assertion fails.
                other.Stop();
            }
        }

        [Fact]
        public void AboutShowsTheUnitTheServerNamedAndLaunchTestReturns()
        {
            using var app = new AppSession();
            app.Do("menu");
            app.Do("tap About");
            app.WaitFor<AboutPage>();
            Assert.Contains("Shop Floor PDA", app.Screen);
            // 027 is the unit ID that LoginTests reads back after login.
            Assert.Contains("027", app.Screen);
            app.Do("tap Return");
            app.WaitFor<HHULaunchListMenu>();

            app.Do("menu");
            app.Do("tap LaunchTest");
            app.WaitFor<HomePage>();
            app.Do("tap Return");
            app.WaitFor<HHULaunchListMenu>();
        }
    }
}
