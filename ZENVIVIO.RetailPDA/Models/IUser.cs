using System;

namespace ZENVIVIO.RetailPDA.Models
{
    /// <summary>
    /// Logged-in user's name, password, super-user flag and the ID and description of their site.
    /// </summary>
    public interface IUser
    {
        //Properties
        String UserName { get; set; }
        String Password { get; set; }
        bool IsSuperUser { get; set; }
        String SiteID { get; set; }
        String SiteDescription { get; set; }
    }
}
