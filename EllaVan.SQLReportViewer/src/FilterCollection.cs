/*
 * Keeps a list of string predicates and tests a value against them. AnyMatches becomes true as
 * soon as one predicate accepts the value.
 */
using System.Collections.Generic;
using EllaVan.SQLReportViewer.Subscription;


internal sealed class FilterCollection {
    
    private List<StringFilter> items;

    public FilterCollection() {
        items = new List<StringFilter>();
    }

    /// <summary>
    /// Returns the live list, so callers add filters to it directly and those filters apply to
    /// later AnyMatches calls.
    /// </summary>
    public List<StringFilter> GetItems() {
        return items;
    }

    private void SetItems(List<StringFilter> value) {
        items = value;
    }

    public bool AnyMatches(string value) {
        MatchContext context = new MatchContext();

        context.value = value;
        // Exists stops at the first filter that returns true and gives false for an empty list.
        return GetItems().Exists(context.Matches);
    }

    private sealed class MatchContext {
        public string value;

        public bool Matches(StringFilter filter) {
            return filter.Invoke(value);
        }
    }

    public delegate bool StringFilter(string p0);
}
