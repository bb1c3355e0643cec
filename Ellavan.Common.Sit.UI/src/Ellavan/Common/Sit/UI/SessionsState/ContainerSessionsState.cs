using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.Common.Sit.Collections.Generic;
using Ellavan.Common.Sit.UI.ExtensionsAndHelpers;

namespace Ellavan.Common.Sit.UI.SessionsState
{
  public class ContainerSessionsState
  {
    /// <summary>
    /// Used by both Equals and GetHashCode so that equal objects produce equal hashes.
    /// </summary>
    private static readonly IEqualityComparer<KeyValuePair<DateTime, SessionState>> comparer =
      new KeyValuePairEqualityComparer<DateTime, SessionState>();

    /// <summary>
    /// Initializes a new instance of the <see cref="ContainerSessionsState"/> class.
    /// </summary>
    /// <param name="zeroSessionDateTime">Last session date and time.</param>
    /// <param name="zeroSessionState">Last session state.</param>
    /// <param name="historicalSessionsState">Historical sessions states with keys as session time.</param>
    public ContainerSessionsState(
      DateTime zeroSessionDateTime,
      SessionState zeroSessionState,
      Dictionary<DateTime, SessionState> historicalSessionsState)
    {
      ZeroSessionState = zeroSessionState;
      ZeroSessionDateTime = zeroSessionDateTime;
      HistoricalSessionsState = historicalSessionsState;
    }

    /// <summary>
    /// Gets last session date and time.
    /// </summary>
    public DateTime ZeroSessionDateTime { get; }

    /// <summary>
    /// Gets last session state.
    /// </summary>
    public SessionState ZeroSessionState { get; }

    /// <summary>
    /// Gets historical sessions states with keys as session time.
    /// </summary>
    public Dictionary<DateTime, SessionState> HistoricalSessionsState { get; }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder("{ ")
        .Append("ZeroSessionDateTime = ").Append(ZeroSessionDateTime)
        .Append(", ZeroSessionState = ").Append(ZeroSessionState)
        .Append(", HistoricalSessionsState = { ");

      foreach (KeyValuePair<DateTime, SessionState> item in HistoricalSessionsState)
        sb.Append(item.Key).Append(" = ").Append(item.Value)
          .Append(", ");

      return sb.Append("} }").ToString();
    }

    public override bool Equals(object obj)
    {
      ContainerSessionsState state = obj as ContainerSessionsState;
      if (state == null)
        return false;

      if (ZeroSessionDateTime != state.ZeroSessionDateTime ||
          ZeroSessionState != state.ZeroSessionState)
        return false;

      // SequenceEqual compares in enumeration order, so dictionaries holding the same pairs in a
      // different order are not equal. A null dictionary on this side is unequal to everything,
      // and one null only on the other side makes SequenceEqual throw.
      return HistoricalSessionsState?.SequenceEqual(state.HistoricalSessionsState, comparer) ?? false;
    }

    public override int GetHashCode()
    {
      // Combines the fields by multiply and add; the arithmetic overflows silently in the default
      // unchecked context.
      int hashCode = 597973443;
      hashCode = hashCode * -1521134295 + ZeroSessionDateTime.GetHashCode();
      hashCode = hashCode * -1521134295 + ZeroSessionState.GetHashCode();
      // Entries are mixed in enumeration order, matching the order-sensitive Equals.
      foreach (KeyValuePair<DateTime, SessionState> item in HistoricalSessionsState ?? Enumerable.Empty<KeyValuePair<DateTime, SessionState>>())
      {
        hashCode = hashCode * -1521134295 + comparer.GetHashCode(item);
      }

      return hashCode;
    }
  }
}
