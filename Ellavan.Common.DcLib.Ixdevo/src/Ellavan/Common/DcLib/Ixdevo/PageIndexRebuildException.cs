using System;

namespace Ellavan.Common.DcLib.Ixdevo
{
    /// <summary>
    /// The classification server rebuilt its page index while a caller was paging through
    /// documents: the caller's token no longer holds and reading restarts from the first page.
    /// </summary>
    public class PageIndexRebuildException : Exception
    {
        public PageIndexRebuildException()
            : base("The page index was rebuilt; reading restarts from the first page.")
        {
        }

        public PageIndexRebuildException(string previousRebuildTs, string rebuildTs)
            : base(string.Format("The page index was rebuilt (from '{0}' to '{1}'); reading restarts from the first page.", previousRebuildTs, rebuildTs))
        {
        }
    }
}
