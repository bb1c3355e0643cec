using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.GroupMembers;
using Ellavan.Common.SitLib.Utils;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Group member lookup (Ellavan.Common.SitLib.GroupMembers). Here the Windows account APIs are
    /// missing, so a lookup takes the code's own error path.
    /// </summary>
    public class P066GroupMembersTests
    {
        // Every log call does nothing (ILog has many members).
        private sealed class NullLog<T> : RealProxy
        {
            private NullLog() : base(typeof(T)) { }

            public override IMessage Invoke(IMessage msg) =>
                new ReturnMessage(null, null, 0, null, (IMethodCallMessage)msg);

            public static T Create() => (T)new NullLog<T>().GetTransparentProxy();
        }

        [Fact]
        public void LookupThatCannotReadTheServersDomainFailsAtEndSearch()
        {
            using (var lookup = new GroupMembersPagedAsyncLookupImpl("srv01", run => run(), true, NullLog<ILog>.Create()))
            {
                var request = new MemberSearchRequest(new PrincipalInfo { LogonName = @"SRV01\Auditors" }, 10, null);
                var iar = lookup.BeginSearch(request, null, null);

                var error = Assert.ThrowsAny<Exception>(() => lookup.EndSearch(iar));
                Assert.IsType<DllNotFoundException>(AsyncResultException.UnwrapAsyncException(error));
            }
        }
    }
}
