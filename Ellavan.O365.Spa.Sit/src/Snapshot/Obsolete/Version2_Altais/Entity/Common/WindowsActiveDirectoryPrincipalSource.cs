/*
 * Holds one Windows Active Directory principal, made of a numeric id, a principal name, a SID
 * string and a domain FQDN, and converts it to and from a four-column CSV row. Header,
 * ConvertToCsv and ConvertFromCsv all use the order Id, PrincipalName, PrincipalSid, DomainFQDN,
 * so changing one of them alone breaks round trips.
 */
using System;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common
{
  internal class WindowsActiveDirectoryPrincipalSource
  {

    private readonly int _id;

    private readonly string _principalName;

    /// <summary>
    /// Kept as the text it was given, and nothing in this class parses or checks the SID format.
    /// </summary>
    private readonly string _principalSid;

    private readonly string _domainFQDN;

    public WindowsActiveDirectoryPrincipalSource(int id,
                                                 string principalName,
                                                 string principalSid,
                                                 string domainFQDN) {
      _id = id;
      _principalName = principalName;
      _principalSid = principalSid;
      _domainFQDN = domainFQDN;
    }

    private static readonly string _header = CsvHelper.Join(nameof(Id),
                                                            nameof(PrincipalName),
                                                            nameof(PrincipalSid),
                                                            nameof(DomainFQDN));

    public int Id => _id;

    public string PrincipalName => _principalName;

    public string PrincipalSid => _principalSid;

    public string DomainFQDN => _domainFQDN;

    public static string ConvertToCsv(WindowsActiveDirectoryPrincipalSource source) {
      return CsvHelper.Join(source.Id.ToString(), source.PrincipalName, source.PrincipalSid, source.DomainFQDN);
    }

    public static WindowsActiveDirectoryPrincipalSource ConvertFromCsv(string csv) {
      var tokens = CsvHelper.Split(csv, 4);
      // Only token 0 is parsed, using int.Parse, which throws on non-numeric text. The other three
      // tokens are stored unchanged as strings.
      return new WindowsActiveDirectoryPrincipalSource(int.Parse(tokens[0]), tokens[1], tokens[2], tokens[3]);
    }

    public static string Header => _header;
  }
}
