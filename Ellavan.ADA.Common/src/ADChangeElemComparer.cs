/*
 * Orders change records by object GUID string, then old object path, then new object path, all
 * compared case-insensitively. The non-generic overload casts both arguments and delegates to the
 * typed comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ellavan.ADA.Common;

internal sealed class ADChangeElemComparer : IComparer<ADChangeElem>, IComparer
{
  public int Compare(ADChangeElem x, ADChangeElem y)
  {
    int result = String.Compare(x.strObjectGuid, y.strObjectGuid, true);
    if (result == 0)
    {
      result = String.Compare(x.strObjectPath, y.strObjectPath, true);
      if (result == 0)
      {
        result = String.Compare(x.strObjectPath_New, y.strObjectPath_New, true);
      }
    }

    return result;
  }

  public int Compare(object x, object y)
  {
    return Compare((ADChangeElem)x, (ADChangeElem)y);
  }
}
