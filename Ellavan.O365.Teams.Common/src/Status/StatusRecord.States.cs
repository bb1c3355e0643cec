// The rest of the partial class StatusRecord (StatusRecord.cs), missing from the tree and written
// from its callers: the state written while a job runs, the state a cancelled run restores over a
// stale running one, and the record stamped with the time it is made.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ellavan.O365.Teams.Common.Status
{
  public partial class StatusRecord
  {
    public const string RunningState = RunInProgress;
    public const string InitialState = Completed;

    public StatusRecord(string state, IReadOnlyDictionary<string, string> itemsStatus)
      : this(state, DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture), itemsStatus)
    {
    }
  }
}
