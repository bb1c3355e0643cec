/*
 * Orders AD change records by their strObjectGuid strings parsed as Guid values, through both the
 * generic and the non-generic comparer interfaces.
 */
namespace Ellavan.ADA.Common.ActiveDirectoryChangesServices
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Ellavan.ADA.AuditDataModel;

	/// <summary>
	/// Класс компарирует два объекта типа ADChangeElem - по objectGuid, сравниваются как GUID
	/// </summary>
	public class ActiveDirectoryObjectGuidComparer : IComparer, IComparer<ADChangeElem>
	{
		#region Public Methods

		public int Compare(object x, object y)
		{
			ADChangeElem change1 = x as ADChangeElem;
			ADChangeElem change2 = y as ADChangeElem;

			if (change1 != null && change2 != null)
			{
				return this.Compare(change1, change2);
			}

			// Thrown when either argument is null or is not an ADChangeElem.
			throw new ArgumentException();
		}

		public int Compare(ADChangeElem x, ADChangeElem y)
		{
			// The Guid constructor throws on a null or malformed string, so every compared record
			// needs a valid GUID string.
			Guid xGuid = new Guid(x.strObjectGuid);
			Guid yGuid = new Guid(y.strObjectGuid);

			return xGuid.CompareTo(yGuid);
		}

		#endregion

	}
}
