/*
 * Joins a site URL and an object URL, adding a slash only when neither side already has one at the
 * join, and trimming trailing slashes from the result.
 */
namespace Ellavan.Spa.Sit.Collect
{
    using System;
    using System.Text;

    public static class UrlHelper
    {
        public static string Combine(string siteUrl, string objUrl)
        {
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new ArgumentNullException("siteUrl");
            }

            if (string.IsNullOrEmpty(objUrl))
            {
                return siteUrl.TrimEnd('/');
            }

            var sb = new StringBuilder(siteUrl.Length + objUrl.Length + 1);
            sb.Append(siteUrl);
            if (!(siteUrl.EndsWith("/", StringComparison.OrdinalIgnoreCase) || objUrl.StartsWith("/", StringComparison.OrdinalIgnoreCase)))
            {
                sb.Append("/");
            }

            sb.Append(objUrl);

            return sb.ToString().TrimEnd('/');
        }
    }
}
