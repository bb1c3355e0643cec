using System.Runtime.CompilerServices;

// The tests reach this part's own (internal) snapshot, request and id rules, as for 147.
[assembly: InternalsVisibleTo("Security.Tests")]
