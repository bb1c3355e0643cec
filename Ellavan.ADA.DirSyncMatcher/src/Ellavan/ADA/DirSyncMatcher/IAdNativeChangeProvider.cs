/*
 * Contract for a source that returns a list of AD change elements.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.DirSyncMatcher
{
	public interface IAdNativeChangeProvider
	{
		List<ADChangeElem> GetChanges();
	}
}
