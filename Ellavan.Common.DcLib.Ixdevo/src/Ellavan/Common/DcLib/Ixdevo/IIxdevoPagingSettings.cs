/*
 * Read-write page sizes for documents and for child documents.
 */
namespace Ellavan.Common.DcLib.Ixdevo
{
    public interface IIxdevoPagingSettings
    {
        int DocPageSize { get; set;}
        int ChildDocPageSize { get;  set; }
    }
}
