using System.Runtime.CompilerServices;

// The tests (tests/Security.Tests/P147SpaSitTests.cs) reach the collector, the snapshot writer and
// reader, which are internal to this assembly.
[assembly: InternalsVisibleTo("Security.Tests")]
