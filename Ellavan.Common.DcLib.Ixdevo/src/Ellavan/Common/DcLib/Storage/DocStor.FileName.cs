namespace Ellavan.Common.DcLib.Storage
{
    public partial class DocStor
    {
        /// <summary>
        /// Name of the store's database file in its folder.
        /// </summary>
        private const string TheFileName = "DocStor.db";
    }
}
