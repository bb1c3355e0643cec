/*
 * Holds a processor's name and type as two strings and converts them to and from a two-column CSV
 * row whose header titles are Name and Type. ToString prints both values, one per line.
 */
using System;
using System.Text;
using Ellavan.Spa.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Enums;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common
{
  public class SnapshotProcessorInfo
  {

    private readonly string _name;

    private readonly string _type;

    public SnapshotProcessorInfo(string name, string type) {
      _name = name;
      _type = type;
    }

    private static readonly string _header = CsvHelper.Join(nameof(Name), nameof(Type));

    public string Name => _name;

    public string Type => _type;

    public override string ToString() {
      return new StringBuilder()
          .Append(nameof(Name))
          .AppendLine(": [" + Name + "]")
          .Append(nameof(Type))
          .AppendLine(": [" + Type + "]")
          .ToString();
    }

    public static string ConvertToCsv(SnapshotProcessorInfo target) {
      return CsvHelper.Join(target.Name, target.Type);
    }

    public static SnapshotProcessorInfo ConvertFromCsv(string csv) {
      // Token 0 is Name and token 1 is Type, the same order ConvertToCsv writes. Both are used as
      // plain text, since nothing is parsed after splitting.
      var tokens = CsvHelper.Split(csv, 2);
      return new SnapshotProcessorInfo(tokens[0], tokens[1]);
    }

    public static string Header => _header;
  }
}
