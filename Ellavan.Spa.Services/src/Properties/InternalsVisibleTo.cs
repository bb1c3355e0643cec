// The tests drive the instance service's internal classes (ServiceHostProxy, the audit configuration converter,
// AgentManager) as its Main and its services do.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Security.Tests")]
