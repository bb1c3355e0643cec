/*
 * Holds the classifications gathered for a path that has no known folder object.
 */
namespace Ellavan.DDC.FileServersCore
{
	using System.Collections.Generic;

	public class MissingObjectCache
	{
		public IEnumerable<int> Classifications { get; set; }
	}
}
