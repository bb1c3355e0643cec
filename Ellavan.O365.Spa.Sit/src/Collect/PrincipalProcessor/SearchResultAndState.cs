/*
 * SearchResult pairs a PrincipalInfo with the IAsyncResult of its pending call, and State pairs a
 * ProcessState with a numeric Id; both are plain mutable holders.
 */
using System;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.O365.Spa.Sit.GroupMembership;

namespace Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor
{
    internal class SearchResult
    {
        PrincipalInfo pi;
        IAsyncResult ar;

        public PrincipalInfo PrincipalInfo { get => pi; set => pi = value; }
        public IAsyncResult AsyncResult { get => ar; set => ar = value; }
    }

    internal class State
    {
        ProcessState processState;
        long objId;

        public ProcessState ProcessState { get => processState; set => processState = value; }
        public long Id { get => objId; set => objId = value; }
    }
}
