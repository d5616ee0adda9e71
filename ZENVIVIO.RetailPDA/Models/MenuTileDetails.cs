/*
 * Carries the display data for one menu tile: image source, command parameter, option ID, display
 * name and visibility. Each property reads and writes its own backing field with no other effect,
 * and TileImgSource is backed by _tileImageSource. A new instance has null strings and IsVisible
 * false until the properties are assigned.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class MenuTileDetails:IMenuTileDetails
    {
        public MenuTileDetails() { }

        string _tileImageSource;
        string _commandParameter;
        string _optionId;
        string _displayName;
        bool _isVisible;

        public string TileImgSource
        {
            get
            {
                return _tileImageSource;
            }
            set
            {

                _tileImageSource = value;
            }
        }

        public string CommandParameter
        {
            get
            {
                return _commandParameter;
            }
            set
            {

                _commandParameter = value;
            }
        }

        public string OptionId
        {
            get
            {
                return _optionId;
            }
            set
            {

                _optionId = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {

                _displayName = value;
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {

                _isVisible = value;
            }
        }
    }
}
