// Part of EllaVan.ChangeReporterProviderInterfaces' UpdateEventArgs (see ClientProxy.cs): the notice as
// the AD change reporter's page (027) fills it in, with the client proxy it concerns.
namespace EllaVan.ChangeReporterProviderInterfaces
{
    public partial class UpdateEventArgs
    {
        public UpdateEventArgs()
        {
        }

        /// <summary>The client proxy the notice concerns.</summary>
        public object Tag { get; set; }
    }
}
