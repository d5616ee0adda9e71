/*
 * Closes the menu by setting MdMenu.IsDismissed, then broadcasts "ReAuthenticate" through
 * MessagingCenter with the view model as sender, for whatever code subscribes to that message.
 */
namespace ZENVIVIO.RetailPDA.ViewModels
{
    using System.Windows.Input;

    using Xamarin.Forms;

    public class LogoutViewModel : ViewModel
    {
        public LogoutViewModel()
        {
        }

        ICommand logoutComplete;

        public ICommand LogoutCompleteCommand
        {
            get
            {
                return this.logoutComplete ?? (this.logoutComplete = new Command(
                    () =>
                    {
                        MdMenu.IsDismissed = true;
                        MessagingCenter.Send<object>(this, "ReAuthenticate");
                    }));
            }
        }
    }
}
