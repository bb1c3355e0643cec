/*
 * Entry point: builds the changes run from command-line arguments and runs it.
 */
namespace Ellavan.O365.Teams.ChangesCollector
{
    public sealed class Program
    {
        public static void Main(string[] args)
        {
            new AuditRunExecutor(args).Run();
        }
    }
}
