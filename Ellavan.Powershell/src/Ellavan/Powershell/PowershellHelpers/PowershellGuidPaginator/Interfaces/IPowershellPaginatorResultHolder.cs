using System;
using System.Collections.Generic;
using System.Management.Automation;

namespace Ellavan.Powershell.PowershellHelpers.PowershellGuidPaginator.Interfaces
{
	/// <summary>
	/// Provides formal contract of methods that allows <see cref="PowershellGuidPaginator.PowershellGuidPaginatorManager"/> (maintainer of ~Guid bounds) to handle collected objects
	/// </summary>
	public interface IPowershellPaginatorResultHolder
	{
		/// <summary>
		/// This callback is initiated by <see cref="PowershellGuidPaginator.PowershellGuidPaginatorManager"/> (single object)
		/// </summary>
		/// <param name="obj">Collected powershell object</param>
		void PutObject(PSObject obj);
		/// <summary>
		/// This callback is initiated by <see cref="PowershellGuidPaginator.PowershellGuidPaginatorManager"/> (batch of objects)
		/// </summary>
		/// <param name="objs">Collected powershell objects</param>
		void PutObjects(IEnumerable<PSObject> objs);
	}
}
