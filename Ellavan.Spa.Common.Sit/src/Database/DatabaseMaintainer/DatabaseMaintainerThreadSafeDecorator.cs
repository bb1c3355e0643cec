/*
 * Decorator that makes any IDatabaseMaintainer serial by holding the lock policy's lock around
 * each call to the inner maintainer. The constructor rejects a null maintainer or a null policy
 * with ArgumentNullException.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer
{
    class DatabaseMaintainerThreadSafeDecorator : IDatabaseMaintainer
    {
        #region "Fields"
        private readonly IDatabaseMaintainer _maintainer;
        private readonly ILockPolicy _lockPolicy;
        #endregion

        #region "Constructors"
        public DatabaseMaintainerThreadSafeDecorator(IDatabaseMaintainer maintainer, ILockPolicy lockPolicy)
        {
            if (maintainer == null)
                throw new ArgumentNullException("maintainer");

            if (lockPolicy == null)
                throw new ArgumentNullException("lockPolicy");

            _maintainer = maintainer;
            _lockPolicy = lockPolicy;
        }
        #endregion

        #region "Methods"
        public bool ExecuteIfTimeExceed(string key, DbKey dbKey, TimeSpan connectionPeriod, Action action)
        {
            bool result;
            // Whatever the inner maintainer returns or throws passes straight through, and the
            // lock is released when the using block is left.
            using (new AutoLock(_lockPolicy))
                result = _maintainer.ExecuteIfTimeExceed(key, dbKey, connectionPeriod, action);
            return result;
        }
        #endregion
    }
}
