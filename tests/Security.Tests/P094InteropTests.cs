using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal;
using Ellavan.Interop;
using Ellavan.Interop.Components;
using Ellavan.Interop.Interfaces;
using Ellavan.Interop.Security;
using Xunit;

namespace Security.Tests
{
    public class P094InteropTests
    {
        [Fact]
        public void GetInstance_WithoutImplementationAssembly_LeavesFactoryUnusable()
        {
            // The factory loads its implementation assembly from the application folder in its
            // type initializer; without it every call fails the same way.
            var first = Assert.Throws<TypeInitializationException>(
                () => ComponentsFactory.GetInstance<IEmailNotificationClient>("EmailClient.dll"));
            Assert.IsType<FileNotFoundException>(first.InnerException);
            Assert.Throws<TypeInitializationException>(
                () => ComponentsFactory.QueryInterface<IEmailNotificationClient>(new object()));
        }

        [Fact]
        public void ComponentHolder_InvalidHandle_FailsBeforeReachingNativeCode()
        {
            using (var holder = new ComponentBaseHandleHolder(new ComponentBaseHandle(IntPtr.Zero, false)))
            {
                var error = Assert.Throws<Hrx>(() => holder.GetHandle());
                Assert.Equal(unchecked((int)0x80000005), error.ErrorCode);
            }
        }

        [Fact]
        public void SecurityToken_Create_HandsNativeCodeAccountDomainAndPassword()
        {
            var password = new SecureString();
            foreach (char c in "p@ss") password.AppendChar(c);

            using (SecurityToken token = SecurityToken.Create("auditor", password, "CORP"))
            {
                var info = (SecurityInfo)Marshal.PtrToStructure(token.GetHandle(), typeof(SecurityInfo));
                Assert.Equal("auditor", info.AccountName);
                Assert.Equal("CORP", info.DomainName);
                Assert.Equal("p@ss", Marshal.PtrToStringUni(info.Password));
            }
        }
    }
}
