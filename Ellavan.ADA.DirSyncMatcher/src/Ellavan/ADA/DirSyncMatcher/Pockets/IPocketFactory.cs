/*
 * Contract that creates pocket readers and pocket writers typed to ADChangeElem.
 */
using Ellavan.ADA.Common;
using Ellavan.Auditing.Services;

namespace Ellavan.ADA.DirSyncMatcher.Pockets
{
	public interface IPocketFactory
	{
		IPocketReader<ADChangeElem> CreatePocketReader();

		IPocketWriter<ADChangeElem> CreatePocketWriter();
	}
}
