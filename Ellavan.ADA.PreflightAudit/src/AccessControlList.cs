/*
 * Holds a naming context and the system audit entries built from one audit configuration; the
 * entry collection is created once and can only be changed in place.
 */
using System.Collections.ObjectModel;

namespace Ellavan.ADA.PreflightAudit
{
    internal class AccessControlList
    {
        private NamingContext _namingContext;
        private readonly Collection<SystemAce> _systemAce = new Collection<SystemAce>();

        public AccessControlList()
        {
        }

        internal NamingContext NamingContext
        {
            get { return _namingContext; }
            set { _namingContext = value; }
        }
        internal Collection<SystemAce> SystemAce
        {
            get { return _systemAce; }
        }
    }    
}
