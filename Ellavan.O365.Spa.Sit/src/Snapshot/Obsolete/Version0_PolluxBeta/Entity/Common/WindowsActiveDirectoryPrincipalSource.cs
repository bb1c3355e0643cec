/*
 * Records a principal's name, SID and domain under an integer id, and round-trips them through a
 * four-field CSV line. Only the id is parsed; the name, SID and domain are kept as the strings the
 * line holds.
 */
using System;
using System.Linq;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Common
{
  internal class WindowsActiveDirectoryPrincipalSource
  {
    private readonly int _id;
    private readonly string _principalName;
    private readonly string _principalSid;
    private readonly string _domainName;

    public WindowsActiveDirectoryPrincipalSource(
      int id,
      string principalName,
      string principalSid,
      string domainName)
    {
      _id = id;
      _principalName = principalName;
      _principalSid = principalSid;
      _domainName = domainName;
    }

    public int Id => _id;
    public string PrincipalName => _principalName;
    public string PrincipalSid => _principalSid;
    /// <summary>
    /// DomainFQDN exposes the value given as domainName. ConvertToCsv writes this value at index 3,
    /// and ConvertFromCsv passes it back in as domainName.
    /// </summary>
    public string DomainFQDN => _domainName;

    #region csv

    public static string ConvertToCsv(WindowsActiveDirectoryPrincipalSource source)
    {
      var fields = new String[4];

      fields[0] = source.Id.ToString();
      fields[1] = source.PrincipalName;
      fields[2] = source.PrincipalSid;
      fields[3] = source.DomainFQDN;

      return CsvHelper.Join(fields);
    }

    public static WindowsActiveDirectoryPrincipalSource ConvertFromCsv(String str)
    {
      var fields = CsvHelper.Split(str, 4);

      return new WindowsActiveDirectoryPrincipalSource(int.Parse(fields[0]),
                                                       fields[1],
                                                       fields[2],
                                                       fields[3]);
    }

    #endregion
  }
}
