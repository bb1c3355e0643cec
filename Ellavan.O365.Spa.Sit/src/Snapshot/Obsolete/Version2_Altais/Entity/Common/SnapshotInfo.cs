/*
 * Wraps a snapshot's collect mode and converts it to and from a one-column CSV row headed
 * "CollectMode", where the mode is written as its integer value and cast back to the enum on
 * reading.
 */
using System;
using System.Text;
using Ellavan.Spa.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Enums;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common
{
  internal class SnapshotInfo
  {

    private readonly CollectMode _collectMode;

    public SnapshotInfo(CollectMode collectMode) {
      _collectMode = collectMode;
    }

    private static readonly string _header = CsvHelper.Join(nameof(CollectMode));

    public CollectMode CollectMode => _collectMode;

    public override string ToString() {
      return new StringBuilder()
          .Append(nameof(CollectMode))
          .AppendLine(": [" + CollectMode + "]")
          .ToString();
    }

    public static string ConvertToCsv(SnapshotInfo source) {
      return CsvHelper.Join(((int) source.CollectMode).ToString());
    }

    public static SnapshotInfo ConvertFromCsv(string csv) {
      // Asks CsvHelper.Split for a single token. int.Parse throws on non-numeric text, and the
      // enum cast accepts any integer, including one that is not a defined mode.
      return new SnapshotInfo((CollectMode) int.Parse(CsvHelper.Split(csv, 1)[0]));
    }

    public static string Header => _header;
  }
}
