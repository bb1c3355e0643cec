/*
 * Wraps one batch of Active Directory change entries together with its cookie and a more-data
 * flag.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.Common
{
	public class ActiveDirectorySearchResult
	{
		public Cookie Cookie { get; private set; }

		public bool MoreData { get; private set; }

		public ReadOnlyCollection<ADChangeElem> Entries { get; private set; }

		public ActiveDirectorySearchResult(Cookie cookie, bool moreData, IEnumerable<ADChangeElem> changes)
		{
			Cookie = cookie;
			MoreData = moreData;
			// ToList copies the sequence, so later changes to the caller's collection do not reach
			// Entries; a null sequence throws here.
			Entries = new ReadOnlyCollection<ADChangeElem>(changes.ToList());
		}
	}
}
