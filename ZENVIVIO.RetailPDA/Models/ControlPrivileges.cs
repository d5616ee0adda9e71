/*
 * Holds one control privilege for a user at a site. It records the menu option and the named
 * control it covers, and whether that control is visible and enabled. The data layer builds one
 * instance per returned row, and GlobalPrivileges keeps the resulting list for the session.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class ControlPrivileges : IControlPrivileges
    {
        private string _siteID;
        private string _userName;
        private string _optionName;
        private string _menuOptionID;
        private string _controlName;
        private bool _isVisible;
        private bool _isEnabled;

        /// <summary>
        /// Every field is set through its property exactly as passed. Nothing is checked here: the
        /// data layer trims the strings before calling, and a null argument is stored as null.
        /// </summary>
        public ControlPrivileges(string siteID, string userName, string optionName, string menuOptionID, string controlName, bool isVisible, bool isEnabled)
        {
            SiteID = siteID;
            UserName = userName;
            OptionName = optionName;
            MenuOptionID = menuOptionID;
            ControlName = controlName;
            IsVisible = isVisible;
            IsEnabled = isEnabled;
        }

        public string SiteID
        {
            get { return _siteID; }
            set { _siteID = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string OptionName
        {
            get { return _optionName; }
            set { _optionName = value; }
        }

        public string MenuOptionID
        {
            get { return _menuOptionID; }
            set { _menuOptionID = value; }
        }

        public string ControlName
        {
            get { return _controlName; }
            set { _controlName = value; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

    }
}
