// The tests (tests/Security.Tests/P173SqlaServiceHostTests.cs) start the service's work and read its
// configuration types, which are internal here.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
