/*
 * Drives the side menu. It holds a fixed list of four entries, and selecting one turns the entry's
 * PageName into a fully qualified view type name in CurrentPage. Setting CurrentPage also closes
 * the pane. The view is expected to bind to CurrentPage and IsPaneOpen to switch pages. Change
 * notifications go through the base ViewModel's OnPropertyChanged.
 */
namespace ZENVIVIO.RetailPDA.ViewModels
{
    using System.Collections.ObjectModel;

    using ZENVIVIO.RetailPDA.Models;

    using Xamarin.Forms;

    public class MenuPageViewModel : ViewModel
    {
        /// <summary>
        /// Filled once in the constructor. The order of the entries is the order in which the menu
        /// shows them.
        /// </summary>
        public ObservableCollection<MyMenuItem> MenuItems { get; set; }

        private MyMenuItem selectedMenuItem { get; set; }

        public MyMenuItem SelectedMenuItem
        {
            get
            {
                return this.selectedMenuItem;
            }
            // Every assignment calls SetPage, including a repeat of the same item or null, so the
            // page is set again even when the selection has not changed.
            set
            {
                this.selectedMenuItem = value;
                this.OnPropertyChanged("SelectedMenuItem");

                this.SetPage(this.selectedMenuItem);
            }
        }

        private bool isPaneOpen;

        public bool IsPaneOpen
        {
            get
            {
                return this.isPaneOpen;
            }
            set
            {
                this.isPaneOpen = value;
                this.OnPropertyChanged("IsPaneOpen");
            }
        }

        private string _page;

        public string CurrentPage
        {
            get
            {
                return this._page;
            }
            set
            {
                this._page = value;
                // The pane closes on every page change, and its notification is raised before
                // CurrentPage's.
                this.IsPaneOpen = false;
                this.OnPropertyChanged("CurrentPage");
            }
        }

        private bool isDimissed;

        public bool IsDismissed
        {
            get
            {
                return this.isDimissed;
            }

            set
            {
                this.isDimissed = value;
                this.OnPropertyChanged("IsDismissed");
            }
        }

        public MenuPageViewModel()
        {
            // Each PageName must match a class name under ZENVIVIO.RetailPDA.Views, because
            // SetPage prefixes that namespace. The "LaunchTest" entry opens HomePage.
            this.MenuItems =
                new ObservableCollection<MyMenuItem>
                    {
                        new MyMenuItem
                            {
                                Icon = "ic_viewa",
                                PageName = "SettingsPage",
                                Title = "Settings"
                            },
                        new MyMenuItem
                            {
                                Icon = "ic_viewb",
                                                           PageName = "AboutPage",
                                Title = "About"
                            },
                        new MyMenuItem
                            {
                                Icon = "ic_viewb",
                                                           PageName = "LogoutPage",
                                Title = "LogOut"
                            },
                        new MyMenuItem
                            {
                                Icon = "ic_viewb",
                                                           PageName = "HomePage",
                                Title = "LaunchTest"
                            }
                    };
        }

        /// <summary>
        /// Runs on the UI thread because the CurrentPage change drives the UI. "AboutPage" becomes
        /// "ZENVIVIO.RetailPDA.Views.AboutPage". A null item gives the namespace prefix alone,
        /// "ZENVIVIO.RetailPDA.Views.".
        /// </summary>
        private void SetPage(MyMenuItem selectedMenuItem)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.CurrentPage = "ZENVIVIO.RetailPDA.Views." + selectedMenuItem?.PageName;
            });
        }
    }
}
