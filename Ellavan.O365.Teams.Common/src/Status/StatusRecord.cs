/*
 * Holds a status as it is read from or written to the store: an overall state string, a timestamp
 * string and optional per-item states. Static helpers map between state strings and CompletionCode
 * flags. HasItemsStatus tells the writer whether the item map should replace the stored item
 * statuses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ellavan.O365.Teams.Common.Status
{
  public partial class StatusRecord
  {
    public const string RunInProgress = "RunInProgress";
    public const string Completed = "Completed";
    public const string Error = "Failed";
    public const string Warning = "CompletedPartially";

    public const string StateAttributeName = "State";
    public const string StatusDateTimeAttributeName = "StatusDateTime";
    public const string ItemStatusesNodeName = "ItemStatuses";

    private readonly IReadOnlyDictionary<string, string> _itemsStatus;
    private readonly bool _hasItemsStatus;
    private readonly string _state;
    private readonly string _statusDateTime;

    /// <summary>
    /// The body runs after the chained constructor, so this record always ends with HasItemsStatus
    /// false, and WriteStatus keeps the stored item statuses.
    /// </summary>
    public StatusRecord(string state) : this(state, new Dictionary<string, string>())
    {
      _hasItemsStatus = false;
    }

    /// <summary>
    /// Chains to the three-argument constructor, which sets the flag true, and then clears it. The
    /// round-trip "O" format with invariant culture keeps the stored text independent of machine
    /// culture.
    /// </summary>
    public StatusRecord(string state, DateTime statusDateTime) : this(state, statusDateTime.ToString("O", CultureInfo.InvariantCulture), new Dictionary<string, string>())
    {
      _hasItemsStatus = false;
    }

    public StatusRecord(string state, string statusDateTime, IReadOnlyDictionary<string, string> itemsStatus)
    {
      _itemsStatus = itemsStatus;
      _state = state;
      _statusDateTime = statusDateTime;
      _hasItemsStatus = true;
    }

    public IReadOnlyDictionary<string, string> ItemsStatus => _itemsStatus;
    public bool HasItemsStatus => _hasItemsStatus;
    public string State => _state;
    public string StatusDateTime => _statusDateTime;

    public CompletionCode GetCompletionCode() => ToCompletionCode(State);

    public CompletionCode GetCompletionCode(string itemId)
    {
      // Returns None when the record has no item statuses or the id is absent.
      if (HasItemsStatus && ItemsStatus.TryGetValue(itemId, out var state))
      {
        return ToCompletionCode(state);
      }

      return CompletionCode.None;
    }

    public static string GetCompleteState(CompletionCode completionCode)
    {
      // Only the Error flag is checked, so a Warning code still maps to Completed.
      if ((completionCode & CompletionCode.Error) == CompletionCode.Error)
      {
        return Error;
      }

      return Completed;
    }

    public static string GetCompleteStateNoExclusion(CompletionCode completionCode)
    {
      // Error takes precedence: a code carrying both the Error and Warning flags maps to Failed,
      // and Warning alone maps to CompletedPartially.
      if ((completionCode & CompletionCode.Error) == CompletionCode.Error)
      {
        return Error;
      }

      if ((completionCode & CompletionCode.Warning) == CompletionCode.Warning)
      {
        return Warning;
      }

      return Completed;
    }

    public static CompletionCode ToCompletionCode(string state)
    {
      // Comparisons are exact and case-sensitive; RunInProgress, null and any unknown text map to
      // None.
      if (state == Completed)
      {
        return CompletionCode.Success;
      }

      if (state == Warning)
      {
        return CompletionCode.Warning;
      }

      if (state == Error)
      {
        return CompletionCode.Error;
      }

      return CompletionCode.None;
    }
  }
}
