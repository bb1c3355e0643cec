/*
 * Exposes a readable and writable Bookmark for a buffer reading context.
 */
namespace Ellavan.ADA.Common.IO
{
    public interface IBufferContextInfo
    {
        Ellavan.Common.Services.IO.Bookmark Bookmark
        {
            get;
            set;
        }
    }

   
}
