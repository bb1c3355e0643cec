/*
 * Holds a file name, a name and a media type for one email attachment.
 */
namespace Ellavan.Spa.Common.Core.Reports.Email
{
    public class Attachment
    {
        public string FileName { get; set; }

        public string Name { get; set; }

        public string MediaType { get; set; }
    }
}
