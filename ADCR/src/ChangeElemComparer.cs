using System;
using System.Collections;
using Ellavan.ADA.Common;

/// <summary>
/// Orders change records by object path, then change type name, then time; a null or
/// non-ADChangeElem argument throws.
/// </summary>
public sealed class ChangeElemComparer : IComparer
{
	public int Compare(object objX, object objY)
	{
		ADChangeElem ADChangeElem = (ADChangeElem)objX;
		ADChangeElem ADChangeElem2 = (ADChangeElem)objY;
		int num;
		bool flag = ChangeElemComparer.BothNotNull(ADChangeElem.strObjectPath, ADChangeElem2.strObjectPath, out num);
		if (flag)
		{
			num = ((ADChangeElem)objX).strObjectPath.CompareTo(((ADChangeElem)objY).strObjectPath);
		}
		bool flag2 = num == 0;
		if (flag2)
		{
			flag = ChangeElemComparer.BothNotNull(ADChangeElem.ctChangeType.ToString(), ADChangeElem2.ctChangeType.ToString(), out num);
			if (flag)
			{
				// Compares the enum names as text, so the order is alphabetical rather than by
				// numeric value.
				num = ((ADChangeElem)objX).ctChangeType.ToString().CompareTo(((ADChangeElem)objY).ctChangeType.ToString());
			}
		}
		bool flag3 = num == 0;
		if (flag3)
		{
			num = ((ADChangeElem)objX).when.CompareTo(((ADChangeElem)objY).when);
		}
		return num;
	}

	/// <summary>
	/// Returns true only when both strings are non-null; otherwise i already holds the result, with
	/// null sorting before non-null and two nulls equal.
	/// </summary>
	private static bool BothNotNull(string str1, string str2, out int i)
	{
		i = 0;
		bool result = false;
		bool flag = str1 == null;
		if (flag)
		{
			bool flag2 = str2 == null;
			if (flag2)
			{
				i = 0;
				result = true;
			}
			else
			{
				i = -1;
				result = true;
			}
		}
		else
		{
			bool flag3 = str2 == null;
			if (flag3)
			{
				i = 1;
				result = true;
			}
		}
		return !result;
	}
}
