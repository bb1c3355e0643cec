/*
 * Contract that takes a list of AD changes and returns a resulting list.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.DirSyncMatcher
{
	public interface IChangeEventMatcher
	{
		List<ADChangeElem> Match(List<ADChangeElem> changes);
	}
}
