/*
 * Holds a user's first and last name, type and company; the constructor starts each one as an
 * empty string rather than null.
 */
namespace MelleNix
{
    public class UserData
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string userType { get; set; }
        public string companyName { get; set; }

        public UserData()
        {
            firstName = "";
            lastName = "";
            userType = "";
            companyName = "";
        }
    }
}
