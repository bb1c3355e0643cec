/*
 * Links a principal id to a source id and a kind of source, and turns that link into a three-field
 * CSV line and back. The source type is stored as its integer value, so the numbering of
 * PrincipalSourceType decides which kind a stored line reads back as.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums;
using System;
using System.Linq;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Common
{
  internal class PrincipalToSourceRelation
  {
    private readonly int _principalId;
    private readonly int _sourceId;
    private readonly PrincipalSourceType _sourceType;

    public PrincipalToSourceRelation(
      int principalId,
      int sourceId,
      PrincipalSourceType sourceType)
    {
      _principalId = principalId;
      _sourceId = sourceId;
      _sourceType = sourceType;
    }

    public int PrincipalId => _principalId;
    public int SourceId => _sourceId;
    public PrincipalSourceType SourceType => _sourceType;

    #region csv

    public static string ConvertToCsv(PrincipalToSourceRelation relation)
    {
      var fields = new String[3];

      fields[0] = relation.PrincipalId.ToString();
      fields[1] = relation.SourceId.ToString();
      fields[2] = ((int)relation.SourceType).ToString();

      return CsvHelper.Join(fields);
    }

    /// <summary>
    /// Casting the parsed integer to PrincipalSourceType accepts any number, even one with no named
    /// member, so an unknown value reaches the new object unchanged.
    /// </summary>
    public static PrincipalToSourceRelation ConvertFromCsv(String str)
    {
      var fields = CsvHelper.Split(str, 3);

      return new PrincipalToSourceRelation(int.Parse(fields[0]),
                                           int.Parse(fields[1]),
                                           (PrincipalSourceType)int.Parse(fields[2]));
    }

    #endregion
  }
}
