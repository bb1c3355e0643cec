// Written for the build: the status enum of the partial class was lost from the decompiled tree.
// Members come from their uses; Working comes first because a new Connection relies on the
// default value meaning that its connect is still running.
namespace SCMLib.AsyncTcpClient
{
    public partial class AsyncTcpClientMultiFamily
    {
        /// <summary>
        /// The status of one connection attempt.
        /// </summary>
        private enum TaskStatus
        {
            Working,
            HaveError,
            Successfull
        }
    }
}
