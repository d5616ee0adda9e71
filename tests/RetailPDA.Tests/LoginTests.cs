/*
 * Runs two login checks through an AppSession: a valid user reaches the pricing menu with price
 * check and labelling enabled but price reduction disabled, while a wrong password, or any login
 * once the server is stopped, raises an alert and leaves LoginPageT showing.
 */
using Xamarin.Forms;
using Xunit;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services.DataLayer;
using ZENVIVIO.RetailPDA.Views;

namespace RetailPDA.Tests
{
    public class LoginTests
    {
        [Fact]
        public void GoodLoginShowsThePricingMenuWithTheUsersOptions()
        {
            using var app = new AppSession("200", "2222");
            app.WaitFor<HHULaunchListMenu>();
            var menu = app.Go<PriceCheckOptionsMenu>("Pricing");
            Assert.True(app.Device.Run(() => menu.FindByName<Button>("cmdPriceCheck").IsEnabled));
            Assert.True(app.Device.Run(() => menu.FindByName<Button>("cmdLabelling").IsEnabled));
            Assert.False(app.Device.Run(() => menu.FindByName<Button>("cmdPriceReduction").IsEnabled));
            // Besides the UI, the login must have filled the static GlobalData and WRCommunication
            // values, so these asserts check the user, site, super-user flag and unit they hold.
            Assert.Equal("200", GlobalData.USERID);
            Assert.Equal("DEFST", GlobalData.SITECODE);
            Assert.False(GlobalData.ISSUPERUSER);
            Assert.Equal("027", WRCommunication.UnitID);
            Assert.Equal("200", WRCommunication.UserID);
        }

        [Fact]
        public void WrongPasswordOrAnUnreachableServerIsRefusedAndStaysOnTheLoginPage()
        {
            using var app = new AppSession(null);
            app.Login("100", "9999");
            var alert = app.WaitForAlert("wrong login details");
            app.Do("answer " + alert.Buttons[0]);
            Assert.IsType<LoginPageT>(app.Page);

            // With the server stopped, the second attempt must fail on reachability and show a
            // different alert from the bad-password case.
            app.Server.Stop();
            app.Login("100", "1234");
            app.WaitForAlert("could not be reached");
            app.Do("answer OK");
            Assert.IsType<LoginPageT>(app.Page);
        }
    }
}
