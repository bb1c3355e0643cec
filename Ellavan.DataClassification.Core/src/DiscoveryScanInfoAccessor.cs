using System;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Keeps the scan bounds of the last matched upload. Copy takes the values, not the records,
    /// since the writer clears its records when it is disposed.
    /// </summary>
    public class DiscoveryScanInfoAccessor : IDiscoveryScanInfoAccessor
    {
        private bool _isDataMatched;

        public DiscoveryScanInfo LeastClassifiedDataObject { get; } = new DiscoveryScanInfo();

        public DiscoveryScanInfo GreatestClassifiedDataObject { get; } = new DiscoveryScanInfo();

        public bool IsDataMatched() => _isDataMatched;

        public void Copy(IDiscoveryScanInfo source)
        {
            CopyInfo(source.LeastClassifiedDataObject, LeastClassifiedDataObject);
            CopyInfo(source.GreatestClassifiedDataObject, GreatestClassifiedDataObject);
            _isDataMatched = true;
        }

        private static void CopyInfo(DiscoveryScanInfo from, DiscoveryScanInfo to)
        {
            to.PageId = from.PageId;
            to.ClassifyDateTime = from.ClassifyDateTime;
        }
    }
}
