// Part of this assembly, lost from the decompiled tree and written from its one caller
// (InstallerHelper.DownloadAndRunWithLog): the watcher of an installer's log, named by the id passed
// to the installer. The log's place and form are hidden in the product's strings: the watcher looks for
// a file in the temporary folder whose name holds the id and keeps its last line; the result codes
// (InstallerResult, PackageResult) are not read from it and stay 0, so the installer's exit code decides.
using System.IO;
using System.Linq;

internal sealed class InstallLogReader
{
    private readonly string logId;

    public InstallLogReader(string logId)
    {
        this.logId = logId;
    }

    /// <summary>True when the log was found and read; its last line goes into the state.</summary>
    public bool TryRead(ref InstallLogState state)
    {
        string log = Directory.GetFiles(Path.GetTempPath(), "*" + logId + "*").FirstOrDefault();
        if (log == null)
            return false;
        using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        using (var reader = new StreamReader(stream))
            state.LastLine = reader.ReadToEnd().TrimEnd().Split('\n').Last().Trim();
        return true;
    }
}

internal sealed class InstallLogState
{
    /// <summary>The installer's own result code, as its log gives it (0: none).</summary>
    public int InstallerResult;

    /// <summary>The result code of the installer's last package, as its log gives it (0: none).</summary>
    public int PackageResult;

    public string LastLine { get; set; }

    public override string ToString()
    {
        return LastLine ?? string.Empty;
    }
}
