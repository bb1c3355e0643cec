/*
 * Adapts a .NET CancellationToken to the ICancellationToken interface. The token is a struct
 * copied in at construction, and both the property and the throw method forward to that copy.
 */
using System.Threading;

#region Usings

#endregion

namespace Ellavan.Common.Services.Threading
{
    public class CancellationTokenDotNetWrapper : ICancellationToken
    {
        private readonly CancellationToken m_token;
        #region Methods

        public CancellationTokenDotNetWrapper(CancellationToken token)
        {
            m_token = token;
        }

        #endregion

        #region Properties

        public bool IsCancellationRequested
        {
            get { return m_token.IsCancellationRequested; }
        }
                
        #endregion

        public void ThrowIfCancellationRequested()
        {
            m_token.ThrowIfCancellationRequested();
        }
    }
}
