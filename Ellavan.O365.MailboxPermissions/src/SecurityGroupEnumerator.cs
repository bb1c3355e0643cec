/*
 * Wraps an enumerator of groups so each group is read as a SecurityGroup built by the membership
 * snapshot. The same object can also be used as an enumerator of PSExchangeObject. MoveNext, Reset
 * and Dispose pass straight to the wrapped enumerator.
 */
using System.Collections.Generic;

using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ExchangeServer;
using Ellavan.O365.MailboxPermissions.Snapshot;

sealed class SecurityGroupEnumerator : IEnumerator<SecurityGroup>, IEnumerator<PSExchangeObject>
{
    public SecurityGroupEnumerator(IEnumerator<Group> enumerator, MembershipSnapshot snapshot)
    {
        this.enumerator = enumerator;
        this.snapshot = snapshot;
    }


    public void Dispose()
    {
        this.enumerator.Dispose();
    }


    public bool MoveNext()
    {
        return this.enumerator.MoveNext();
    }

    public void Reset()
    {
        this.enumerator.Reset();
    }


    public SecurityGroup Current
    {
        get
        {
            // Nothing is cached, so a new SecurityGroup is built on every read of Current, and a
            // null inner item gives null.
            return this.enumerator.Current != null
                    ? this.snapshot.CreateSecurityGroup(this.enumerator.Current)
                    : null;
        }
    }

    object System.Collections.IEnumerator.Current
    {
        get
        {
            return this.Current;
        }
    }

    /// <summary>
    /// This view returns the same converted value as the typed Current, so code that expects
    /// PSExchangeObject items can consume security groups.
    /// </summary>
    PSExchangeObject IEnumerator<PSExchangeObject>.Current
    {
        get
        {
            return this.Current;
        }
    }


    private readonly IEnumerator<Group> enumerator;

    private readonly MembershipSnapshot snapshot;
}
