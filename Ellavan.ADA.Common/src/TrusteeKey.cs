/*
 * Mutable struct pairing a SID with an object GUID.
 */
using System;
using System.Security.Principal;

internal struct TrusteeKey
{
    public SecurityIdentifier Sid;
    public Guid ObjectGuid;
}
