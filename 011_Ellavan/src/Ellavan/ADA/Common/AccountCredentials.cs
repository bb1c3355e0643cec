// Written from its caller (CTaskInfo.DataProcessingAccount): a user name and password.
namespace Ellavan.ADA.Common
{
    public class AccountCredentials
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
