namespace Ellavan.Common.DcLib.Ixdevo.RestApi
{
    internal static class Constants
    {
        /// <summary>
        /// The paging reference the REST API takes for "from the first page" and gives back when
        /// there is no further page.
        /// </summary>
        public const string NullString = "null";
    }
}
