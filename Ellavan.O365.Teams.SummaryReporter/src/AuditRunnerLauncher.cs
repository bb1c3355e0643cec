/// <summary>
/// Entry point: builds a TeamsAuditRunner from the command-line arguments and runs it.
/// </summary>
public sealed class AuditRunnerLauncher
{
    public static void Main(string[] args)
    {
        new TeamsAuditRunner(args).Run();
    }
}
