/*
 * Exception for a user who cannot create applications. The resource message is formatted with the
 * user name, which UserName also keeps.
 */
using System;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    [Serializable]
    public class UserCanNotCreateAppsException : Exception
    {
        private string _userName;

        public UserCanNotCreateAppsException(string userName) :
            base(string.Format(Resource.ERROR_CANNOT_CREATE_APPS, userName))
        {
            UserName = userName;
        }

        public string UserName { get => _userName; set => _userName = value; }
    }
}
