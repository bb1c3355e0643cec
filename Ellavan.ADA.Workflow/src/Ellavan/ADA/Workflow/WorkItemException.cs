/*
 * An exception carrying, besides its message and optional inner exception, the name of a module;
 * both constructors store that name through SetModule, and Module exposes it read-only.
 */
namespace Ellavan.ADA.Workflow
{
    public partial class WorkItemException : System.Exception
    {
        private string _module;

        public WorkItemException(string message, string module)
            : base(message)
        {
            SetModule(module);
        }

        public WorkItemException(string message, string module, System.Exception innerException)
            : base(message, innerException)
        {
            SetModule(module);
        }

        public string Module
        {
            get { return _module; }
        }

        private void SetModule(string module)
        {
            _module = module;
        }
    }
}
