/*
 * Orders AD change records by comparing their ObjectSid values with ObjectSid's own CompareTo.
 */
namespace Ellavan.ADA.Common.ActiveDirectoryChangesServices
{
	using System.Collections.Generic;

	public class ActiveDirectoryObjectSidComparer : IComparer<ADChangeElem>
	{
		#region Public Methods

		public int Compare(ADChangeElem x, ADChangeElem y)
		{
			return x.ObjectSid.CompareTo(y.ObjectSid);
		}

		#endregion
	}
}
