/*
 * Stores a pair of parent and child ids and round-trips it through a two-field CSV line. Both
 * conversion methods put the parent at index 0 and the child at index 1.
 */
using System;
using System.Linq;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Common
{
  internal class PrincipalMembership
  {
    private readonly int _parentId;
    private readonly int _childId;

    public PrincipalMembership(
      int parentId,
      int childId)
    {
      _parentId = parentId;
      _childId = childId;
    }

    public int ParentId => _parentId;
    public int ChildId => _childId;

    #region csv

    public static string ConvertToCsv(PrincipalMembership membership)
    {
      var fields = new String[2];

      fields[0] = membership.ParentId.ToString();
      fields[1] = membership.ChildId.ToString();

      return CsvHelper.Join(fields);
    }

    /// <summary>
    /// int.Parse throws if either field is not a whole number, so a malformed line fails here
    /// instead of producing a membership.
    /// </summary>
    public static PrincipalMembership ConvertFromCsv(String str)
    {
      var fields = CsvHelper.Split(str, 2);

      return new PrincipalMembership(int.Parse(fields[0]),
                                     int.Parse(fields[1]));
    }

    #endregion
  }
}
