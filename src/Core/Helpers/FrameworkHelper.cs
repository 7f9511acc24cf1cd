using System;
using System.Globalization;

namespace VellevanX.Core.Helpers
{
    public static class FrameworkHelper
    {
        /// <summary>
        /// The value as T, or null when it is missing or doesn't parse.
        /// </summary>
        public static T? TryParse<T>(string value) where T : struct
        {
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }
    }
}
