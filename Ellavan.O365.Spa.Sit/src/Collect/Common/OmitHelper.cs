/*
 * Matches a URL against an exclusion pattern over the whole string, ignoring case, with "*"
 * matching any run of characters. A null on either side never matches.
 */
using System.Text.RegularExpressions;

namespace Ellavan.O365.Spa.Sit.Collect.Common
{
  static class OmitHelper
  {
    #region Public Methods

    public static bool IsMatchWildcard(string exclude, string url)
    {
      if (exclude == null || url == null)
      {
        return false;
      }

      const string wildcard = "/*";

      // Trim "/*"
      if (url.EndsWith(wildcard, System.StringComparison.OrdinalIgnoreCase))
      {
        url = url.Remove(url.LastIndexOf('/'));
      }

      // Trim "/*"
      if (exclude.EndsWith(wildcard, System.StringComparison.OrdinalIgnoreCase))
      {
        exclude = exclude.Remove(exclude.LastIndexOf('/'));
      }

      // Escape all for regex, then replace all wildcards to regex format
      var regexExclude = Regex.Escape(exclude).Replace(@"\*", @".*");
      var regex = new Regex(@"^" + regexExclude + @"$", RegexOptions.IgnoreCase);

      return regex.IsMatch(url);
    } 
    
    #endregion
  }
}
