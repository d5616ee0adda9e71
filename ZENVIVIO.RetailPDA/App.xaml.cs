/*
 * Starts the app on a login page, switches to the master-detail main page once the login view
 * model reports success, and returns to a login page whenever a "ReAuthenticate" message arrives.
 * The constructor copies a stored "IPAddress" property into the data layer's server address.
 * OnStart then starts App Center, builds the single LoginViewModel and watches its property
 * changes. The same view model instance is bound to each new login page, so its state carries over
 * when re-authenticating.
 */
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Views;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using AppCent = Microsoft.AppCenter;

namespace ZENVIVIO.RetailPDA
{
    public partial class App : Application
    {
        LoginViewModel loginViewModel;
        public App()
        {
            InitializeComponent();

            LoadNetworkSettings();

        }

        protected override void OnStart()
        {
            AppCent.AppCenter.Start("android={Your Android App secret here};" +
                  "uwp={Your UWP App secret here};" +
                  "ios={Your iOS App secret here}",
                  typeof(Analytics), typeof(Crashes));
            // AlwaysSend lets crash reports go out without prompting the user for each one.
            Crashes.NotifyUserConfirmation(UserConfirmation.AlwaysSend);
            loginViewModel = new LoginViewModel();
            MainPage = new LoginPageT { BindingContext = loginViewModel };
            // The handler ignores every property except "LoginStatus".
            loginViewModel.PropertyChanged += LoginVm_PropertyChanged;

            // The message can be sent from any thread, so the page swap below is marshalled to the
            // main thread.
            MessagingCenter.Subscribe<object>(this, "ReAuthenticate", (sender) => {
                  var page = MainPage;
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainPage = new LoginPageT { BindingContext = loginViewModel };
                });
            });

        }

        protected override void OnSleep()
        {
          }

        protected override void OnResume()
        {
        }
        private async void LoginVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LoginStatus")
            {
                // True replaces the whole page stack with the main page, while false leaves the
                // login page in place and shows an alert over it.
                if (loginViewModel.LoginStatus)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MainPage = new MainMasterDetailPage();
                    });
                else
                {
                    await Application.Current.MainPage.DisplayAlert("You have entered wrong login details", "OK", "?");
                }
            }
        }
        private static void LoadNetworkSettings()
        {

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("My custom event");



            // The key check avoids a KeyNotFoundException when no address has been saved yet, in
            // which case ServerIP keeps its existing value.
            if (Application.Current.Properties.ContainsKey("IPAddress"))
            {
                var ipAddress = (Application.Current.Properties["IPAddress"]);
                // Properties stores values as object, so ToString converts the value to the string
                // that ServerIP takes.
                Services.DataLayer.WRCommunication.ServerIP = ipAddress.ToString();
            }


        }

    }


}
