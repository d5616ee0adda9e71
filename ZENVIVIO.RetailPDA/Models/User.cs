/*
 * Mutable IUser implementation built in one step. The constructor copies all nine arguments into
 * properties. Beyond the interface, it adds first and last names, an active flag and IsWithBO.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class User : IUser
    {
        private string _userName;
        private string _password;

        /// <summary>
        /// The firtName argument is stored in FirstName. No argument is checked, so null strings
        /// are kept as they are.
        /// </summary>
        public User(string username,
            string password,
            string firtName,
            string lastName,
            bool isSuperUser,
            bool isActive,
            string siteID,
            string siteDescription,
            bool isWithBO)
        {
            this.UserName = username;
            this.Password = password;
            this.FirstName = firtName;
            this.LastName = lastName;
            this.IsSuperUser = isSuperUser;
            this.IsActive = isActive;
            this.SiteID = siteID;
            this.SiteDescription = siteDescription;
            this.IsWithBO = isWithBO;
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public bool IsSuperUser { get; set; }

        public bool IsActive { get; set; }

        public string SiteID { get; set; }

        public string SiteDescription { get; set; }

        public bool IsWithBO { get; set; }
       
        /// <summary>
        /// UserName and Password use explicit backing fields but behave like auto-properties.
        /// </summary>
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }
    }
}
