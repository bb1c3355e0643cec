// The entry point, missing from the tree: the shortest start that ServiceHost implies.
// ServiceHost decides between the service and the --debug console loop.
internal static class Program
{
    private static void Main(string[] args)
    {
        using (var host = new ServiceHost())
        {
            host.Run(args);
        }
    }
}
