namespace ZENVIVIO.RetailPDA.Models
{
    public class User : IUser
    {
        private string _userName;
        private string _password;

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
        }
       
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
