// Added: the folder and file names GetNonOwnerMailboxAccessExeFilePath combines, lost from the tree.
// The executable is the NOMBA worker that part 099 builds (Ellavan.NOMBA.ExchangeWorker.exe), in its
// own folder beside the host's folder.
namespace Ellavan.ADA.Exchange.Workflow
{
    public static partial class NombaWorkflowComponentFactory
    {
        private const string NonOwnerMailboxAccessFolderName = "NOMBA";
        private const string NonOwnerMailboxAccessExeName = "Ellavan.NOMBA.ExchangeWorker.exe";
    }
}
