/*
 * Disposable principal processor; ProcessPrincipal and GenerateId each return an int, and
 * asynchronous work sits between BeginAsyncProcessing and EndAsyncProcessing.
 */
using System;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;

namespace Ellavan.Spa.Sit.Collect.PrincipalProcessor
{
    interface IPrincipalProcessor : IDisposable
    {
        int ProcessPrincipal(Principal principal);
        int GenerateId();
        void BeginAsyncProcessing();
        void EndAsyncProcessing();
    }   
}
