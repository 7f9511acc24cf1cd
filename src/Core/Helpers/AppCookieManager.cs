using System;
using System.Web;

namespace Core.Helpers
{
    public static class AppCookieManager
    {
        /// <summary>
        /// Sets one cookie each for the token, names and e-mail address on the current response;
        /// persistent ones last a year.
        /// </summary>
        public static void SetAppCookies(string token, string firstName, string lastName, string emailAddress, bool persistent)
        {
            SetCookie("token", token, persistent);
            SetCookie("firstName", firstName, persistent);
            SetCookie("lastName", lastName, persistent);
            SetCookie("email", emailAddress, persistent);
        }

        private static void SetCookie(string name, string value, bool persistent)
        {
            HttpCookie cookie = new HttpCookie(name, value);
            if (persistent)
                cookie.Expires = DateTime.Now.AddYears(1);
            HttpContext.Current.Response.Cookies.Add(cookie);
        }
    }
}
