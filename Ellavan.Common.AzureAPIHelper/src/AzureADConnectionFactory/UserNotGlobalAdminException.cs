/*
 * Exception for a user who is not a global administrator. ConnectionFactoryErrorHelper lets it
 * pass through to its caller.
 */
using System;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    [Serializable]
    public class UserNotGlobalAdminException : Exception
    {
        private string _userName;

        public UserNotGlobalAdminException(string userName) :
            base(string.Format(Resource.ERROR_NOT_ADMIN, userName))
        {
            UserName = userName;
        }

        public string UserName { get => _userName; set => _userName = value; }
    }
}
