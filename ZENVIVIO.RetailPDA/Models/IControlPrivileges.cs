/*
 * Per-user, per-site visibility and enablement flags for a named control, linked to a menu option
 * ID.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public interface IControlPrivileges
    {
        string SiteID { get; set; }
        string UserName { get; set; }
        string ControlName { get; set; }
        string MenuOptionID { get; set; }
        bool IsVisible { get; set; }
        bool IsEnabled { get; set; }
    }
}
