using System;
using System.Linq;

namespace Ellavan.Powershell.PowershellHelpers.PowershellGuidPaginator.Interfaces
{
	/// <summary>
	/// Provides functions to explain <see cref="PowershellGuidPaginator.PowershellGuidPaginatorManager"/> how to operate with data of type <see cref="PowershellGuidBounds"/>
	/// </summary>
	public interface IPowershellGuidPolicy
	{
		/// <summary>
		/// These are initial bounds (deal), e.g. 0 .. MAX(GUID) / 2 to be split to a number of <see cref="PowershellGuidBounds"/>
		/// </summary>
		PowershellGuidBounds Bounds { get; }
		/// <summary>
		/// This is how much shall be first <see cref="PowershellGuidBounds.Split(uint)"/> bounds in Bounds.
		/// E.g. Bounds.Split(InitialSplitCount)
		/// </summary>
		uint InitialSplitCount { get; }
		/// <summary>
		/// This is the final incident there's a single resulting PSOBject in <see cref="PowershellGuidBounds"/> we still keep on spliting Bounds.
		/// <remarks> When this threshold is reached we stop spliting and start collecting objects from Bounds which we've reached.</remarks>
		/// </summary>
		uint SplitCount { get; }
		/// <summary>
		/// This is a value of N where N>2 - SplitQueries (generic powershell calls executed to retreive objects by supplying bounds for [AuditArchive_.GUID] column) to be performed.
		/// <seealso cref="PowershellGuidPaginator.PowershellGuidPaginatorManager.DoCollect"/>
		/// </summary>
		uint MaxResultSize { get; }

	}
}
