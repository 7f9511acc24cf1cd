using System;
using System.Configuration;

namespace VellevanX.Core.Helpers
{
    public class AccountSourceHelper
    {
        /// <summary>
        /// The source that Web.config's "AccountSource:{host}" setting names for the referrer's
        /// host, else null.
        /// </summary>
        public string GetAccountSource(Uri referrer)
        {
            return ConfigurationManager.AppSettings["AccountSource:" + referrer.Host];
        }
    }
}
