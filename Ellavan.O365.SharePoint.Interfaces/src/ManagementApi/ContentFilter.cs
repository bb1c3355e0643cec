/*
 * Holds the content type and time window passed to IManagementDataService.GetAvailableContent. The
 * copy constructor duplicates all three properties and throws on a null source.
 */
namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  using System;

  public class ContentFilter
  {
    public ContentFilter()
    {
    }

    public ContentFilter(ContentFilter other)
    {
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }

      this.ContentType = other.ContentType;
      this.StartTime = other.StartTime;
      this.EndTime = other.EndTime;
    }

    public ContentType ContentType { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }
  }
}
