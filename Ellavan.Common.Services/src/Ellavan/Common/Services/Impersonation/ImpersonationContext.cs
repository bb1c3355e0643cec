using System.Security.Principal;
using Ellavan.Common.Services.Native;

namespace Ellavan.Common.Services.Impersonation
{
    /// <summary>
    /// Impersonates the given token while it lives; Undo or Dispose reverts and closes the token.
    /// </summary>
    internal sealed class ImpersonationContext : IImpersonationContext
    {
        private SafeTokenHandle _token;
        private WindowsImpersonationContext _context;

        public ImpersonationContext(SafeTokenHandle token)
        {
            _token = token;
            _context = WindowsIdentity.Impersonate(token.DangerousGetHandle());
        }

        public void Undo()
        {
            if (_context != null)
            {
                _context.Undo();
                _context = null;
            }

            if (_token != null)
            {
                _token.Dispose();
                _token = null;
            }
        }

        public void Dispose()
        {
            Undo();
        }
    }
}
