/// <summary>
/// Entry point of the SIT collection runner: <c>&lt;plan&gt; [scopechanged | JustUploadDataPart1 |
/// JustUploadDataPart2]</c>. The runner reads the process's arguments itself.
/// </summary>
public sealed class Program
{
    public static void Main()
    {
        new SitCollectionRunner().Run();
    }
}
