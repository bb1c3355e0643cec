/*
 * Pairs a transit id with a principal id and converts the pair to and from a two-column CSV row
 * headed TransitId and PrincipalId. Both values are written with int.ToString and read back with
 * int.Parse, which throws on non-numeric text.
 */
using System;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common
{
  public class TransitPrincipal
  {

    private readonly int _transitId;

    private readonly int _principalId;

    public TransitPrincipal(int transitId, int principalId) {
      _transitId = transitId;
      _principalId = principalId;
    }

    private static readonly string _header = CsvHelper.Join(nameof(TransitId), nameof(PrincipalId));

    public int TransitId => _transitId;

    public int PrincipalId => _principalId;

    public static string ConvertToCsv(TransitPrincipal instance) {
      return CsvHelper.Join(instance.TransitId.ToString(), instance.PrincipalId.ToString());
    }

    public static TransitPrincipal ConvertFromCsv(string csv) {
      var tokens = CsvHelper.Split(csv, 2);
      return new TransitPrincipal(int.Parse(tokens[0]), int.Parse(tokens[1]));
    }

    public static string Header => _header;
  }
}
