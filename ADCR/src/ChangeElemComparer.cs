/*
 * Orders change elements by object path, then by the ToString text of the change type, then by
 * when. Each later key only breaks a tie in the one before it.
 */
using System;
using System.Collections;
using Ellavan.ADA.Common;

public sealed class ChangeElemComparer : IComparer
{
	public int Compare(object objX, object objY)
	{
		ADChangeElem elemX = (ADChangeElem)objX;
		ADChangeElem elemY = (ADChangeElem)objY;
		int comparison;
		// On a null path, comparison is already set: null sorts before non-null, and two nulls
		// tie.
		bool bothPresent = ChangeElemComparer.BothNotNull(elemX.strObjectPath, elemY.strObjectPath, out comparison);
		if (bothPresent)
		{
			comparison = ((ADChangeElem)objX).strObjectPath.CompareTo(((ADChangeElem)objY).strObjectPath);
		}
		bool pathsEqual = comparison == 0;
		if (pathsEqual)
		{
			// Change types compare as text, so their order follows the strings, not any numeric
			// value.
			bothPresent = ChangeElemComparer.BothNotNull(elemX.ctChangeType.ToString(), elemY.ctChangeType.ToString(), out comparison);
			if (bothPresent)
			{
				comparison = ((ADChangeElem)objX).ctChangeType.ToString().CompareTo(((ADChangeElem)objY).ctChangeType.ToString());
			}
		}
		bool changeTypesEqual = comparison == 0;
		if (changeTypesEqual)
		{
			comparison = ((ADChangeElem)objX).when.CompareTo(((ADChangeElem)objY).when);
		}
		return comparison;
	}

	/// <summary>
	/// Returns true only when both strings are non-null. Otherwise i holds -1 if only str1 is null,
	/// 1 if only str2 is null, 0 if both are.
	/// </summary>
	private static bool BothNotNull(string str1, string str2, out int i)
	{
		i = 0;
		bool result = false;
		bool firstIsNull = str1 == null;
		if (firstIsNull)
		{
			bool bothNull = str2 == null;
			if (bothNull)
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
			bool onlySecondNull = str2 == null;
			if (onlySecondNull)
			{
				i = 1;
				result = true;
			}
		}
		return !result;
	}
}
