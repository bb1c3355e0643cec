/*
 * Applies deletion flags to lists of AD change records, and builds backslash-joined location
 * strings from string lists or from hashtables of string lists.
 */
namespace Ellavan.ADA.Common.ActiveDirectoryChangesServices
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Ellavan.ADA.AuditDataModel;

	public static class ActiveDirectoryChangesService
	{
		/// <summary>
		/// Walks the changes and their details backwards so RemoveAt never shifts an index not yet
		/// visited. Details flagged bDeleted are removed. Only AD_CHANGE_MODIFIED changes left with
		/// no details are dropped; other change types stay even when they are empty.
		/// </summary>
		public static void Applay_bDeleted(IList<ADChangeElem> adchanges)
		{
			for (int iUser = adchanges.Count - 1; iUser >= 0; iUser--)
			{
				ADChangeElem change = adchanges[iUser];

				for (var i = change.arrDetails.Count - 1; i >= 0; i--)
				{
					if (((ADChangeDetails)change.arrDetails[i]).bDeleted)
						change.arrDetails.RemoveAt(i);
				}

				// if after removing deleted details there is nothing to report we should remove full event
				if (change.ctChangeType == ChangeType.AD_CHANGE_MODIFIED && change.arrDetails.Count == 0)
				{
					adchanges.RemoveAt(iUser);
				}
			}
		}

		public static string GetWhere(List<string> sList)
		{
			string where = string.Empty;
			foreach (string item in sList)
			{
				where = where + item + "\\";
			}

			// Drops the trailing separator, so the items a and b give a\b, and an empty list gives
			// an empty string.
			if (where.Length > 0)
			{
				where = where.Remove(where.Length - 1);
			}

			return where;
		}

		public static string GetWhere(Hashtable h)
		{
			var sList = new List<string>();
			// Each value must be a List<string>. Values are merged without duplicates in
			// first-seen order, and an empty table yields the literal Null.
			if (h.Count > 0)
			{
				foreach (List<string> item in h.Values)
				{
					foreach (string val in item)
					{
						if (!sList.Contains(val))
						{
							sList.Add(val);
						}
					}
				}
			}
			else
			{
				return "Null";
			}

			return GetWhere(sList);
		}
	}
}
