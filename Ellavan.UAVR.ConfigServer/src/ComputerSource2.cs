/*
 * Wraps an existing computer source and pairs it with a secured account and an id string. The
 * discovery object, type and item enumeration are all read from the wrapped source on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ComputerCollectionManagement.Interfaces;
using sessioninterfaces.ComputerCollectionTypes;

namespace Ellavan.UAVR.ConfigServer
{
    public class ComputerSource2 : IComputerSource2
    {
        protected IComputerSource src;
        protected SecuredAccount account;
        protected string id;

        public SecuredAccount Account
        {
            get { return account; }
        }

        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Arguments are stored without checks, so a null source only fails later, when a
        /// forwarding member is used.
        /// </summary>
        public ComputerSource2(IComputerSource src, SecuredAccount account, string id)
        {
            this.src = src;
            this.account = account;
            this.id = id;
        }

        public DiscoverySharedObject DiscoveryObject
        {
            get { return src.DiscoveryObject; }

        }

        public ComputerSourceType Type
        {
            get { return src.Type; }
        }

        public IEnumerator<IComputerItem> GetEnumerator()
        {
            // The cast throws InvalidCastException if the wrapped source does not implement the
            // generic enumerable.
            return ((IEnumerable<IComputerItem>)src).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Returns the same generic enumerator, so both enumeration paths yield identical
            // items.
            return ((IEnumerable<IComputerItem>)src).GetEnumerator();
        }
    }
}
