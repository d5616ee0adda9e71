namespace ZENVIVIO.RetailPDA.Models
{
    /// <summary>
    /// A single menu entry made of its menu ID, option ID and displayed caption.
    /// </summary>
    public interface IMenuOptions
    {

        string MenuID { get; set; }
        string OptionID { get; set; }
        string Caption { get; set; }
    }
}
