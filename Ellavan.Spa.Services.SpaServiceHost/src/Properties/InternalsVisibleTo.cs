// The tests drive the host's internal classes (ServiceHostProxy, TaskServiceHost) as its Main does.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Security.Tests")]
