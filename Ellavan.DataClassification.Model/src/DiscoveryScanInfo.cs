/*
 * Pairs an int page id with the time the page was classified. The constructor sets
 * ClassifyDateTime to DateTime.MinValue, which equals default(DateTime), so an unset time compares
 * equal to DateTime.MinValue.
 */
using System;

namespace Ellavan.DataClassification
{
	public class DiscoveryScanInfo
	{
		public int PageId
        {
			get
            {
				return _pageId;
            }
			set
            {
				_pageId = value;
            }
		}

		public DateTime ClassifyDateTime
        {
			get
            {
				return _classifyDateTime;
            }
			set
            {
				_classifyDateTime = value;
            }
		}

		public DiscoveryScanInfo()
        {
			ClassifyDateTime = DateTime.MinValue;
		}

		private int _pageId;

		private DateTime _classifyDateTime;
	}
}
