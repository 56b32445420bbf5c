/*
 * Carries the user name and password that LoginToServer on IInDesignAuthenticateService takes to
 * sign in to a site.
 */
namespace PELSALIA.Framework.Models.Services
{
    public class AuthenticationInfo
    {
        /// <summary>
        /// User name to take action on web site
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Password to authenticate action on website
        /// </summary>
        public string PassWord { get; set; }
    }
}
