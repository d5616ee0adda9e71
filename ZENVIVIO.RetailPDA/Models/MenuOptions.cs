/*
 * Holds one menu option a user may use: the menu it belongs to, the option's ID and its caption,
 * as built from the user-access lookup.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class MenuOptions : IMenuOptions
    {
        private string _menuID;
        private string _optionID;
        private string _caption;

        /// <summary>
        /// The first argument becomes MenuID, despite its parameter name.
        /// </summary>
        public MenuOptions(string menuOptionID, string optionID, string caption)
        {
            MenuID = menuOptionID;
            OptionID = optionID;
            Caption = caption;
        }

        public string MenuID
        {
            get { return _menuID; }
            set { _menuID = value; }
        }
        public string OptionID
        {
            get { return _optionID; }
            set { _optionID = value; }
        }
        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

    }
}
