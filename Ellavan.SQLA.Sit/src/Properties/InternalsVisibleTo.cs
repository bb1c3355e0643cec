// The manager (154, Ellavan.SQLA.Sit.Manager) builds its collect consumer and snapshot reader on
// this assembly's archive writer and readers, which are internal here.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Ellavan.SQLA.Sit.Manager")]

// The tests (tests/Security.Tests/P153SqlaSitTests.cs) reach the snapshot archive writer and readers.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
