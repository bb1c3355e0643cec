// The tests (tests/Security.Tests/P150SqlaDataClassificationTests.cs) reach the source selector and
// the version validator, which are internal here.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
