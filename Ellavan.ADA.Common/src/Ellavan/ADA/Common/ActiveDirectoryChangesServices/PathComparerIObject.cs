namespace Ellavan.ADA.Common.ActiveDirectoryChangesServices
{
	using System.Collections.Generic;
	using Ellavan.ADA.AuditDataModel;

	/// <summary>
	/// Класс компарирует два объекта типа IObject - по ObjectPath, сравниваются как строки
	/// </summary>
	public class PathComparerIObject : IComparer<IObject>
	{
		#region Public Methods

		/// <summary>
		/// Uses culture-sensitive comparison; a null path sorts before any string.
		/// </summary>
		public int Compare(IObject x, IObject y)
		{
			return string.Compare(x.ObjectPath, y.ObjectPath);
		}

		#endregion

	}
}
