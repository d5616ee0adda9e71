/*
 * Describes a menu tile: image source, command parameter, display name, option ID and visibility.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public interface IMenuTileDetails
    {
        string TileImgSource { get; set; }
        string CommandParameter { get; set; }
        string DisplayName { get; set; }
        string OptionId { get; set; }
        bool IsVisible { get; set; }
    }
}
