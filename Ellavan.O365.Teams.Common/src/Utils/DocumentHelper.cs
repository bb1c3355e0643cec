using System.Text.RegularExpressions;

namespace Ellavan.O365.Teams.Common.Utils
{
  public static class DocumentHelper
  {
    /// <summary>
    /// Parses URL and retrieves part of URL which identifies the document path
    /// </summary>
    /// <param name="url">URL to parse</param>
    /// <returns>Document path</returns>
    public static string GetDocumentPath(string url)
    {
      if (url == null)
        return null;

      // The greedy leading .* makes the match take the segment just before the last three numeric
      // segments; "a/b/Doc/1/2/3" gives "Doc".
      var match = Regex.Match(url, ".*/(?<DocumentPath>.*)/\\d+/\\d+/\\d+");
      return match.Success ? match.Result("${DocumentPath}") : null;
    }
  }
}
