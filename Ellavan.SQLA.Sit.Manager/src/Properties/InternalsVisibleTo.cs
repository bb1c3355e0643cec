// The tests (tests/Security.Tests/P154SqlaSitManagerTests.cs) reach the manager's default
// configuration, which is internal here.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
