using System;

namespace Core.Helpers
{
    public static class CompressHelper
    {
        /// <summary>
        /// True when the Accept-Encoding header lists gzip.
        /// </summary>
        public static bool IsGZipSupported(string acceptEncoding)
        {
            return acceptEncoding != null && acceptEncoding.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
