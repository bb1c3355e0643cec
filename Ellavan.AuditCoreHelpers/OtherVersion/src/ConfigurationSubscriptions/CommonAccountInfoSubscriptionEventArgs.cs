using System;
namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
	/// <summary>
	/// This class provides the information about the common account that has been changed.
	/// </summary>
	public class CommonAccountInfoSubscriptionEventArgs:EventArgs
    {
        /// <summary>
        /// Wraps the parsed common account. The value is passed in as given and is not checked for
        /// null.
        /// </summary>
        CommonAccountInfo _accountInfo;
        public CommonAccountInfoSubscriptionEventArgs(CommonAccountInfo accountInfo)
        {
            SetAccountInfo(accountInfo);
        }
        public CommonAccountInfo AccountInfo
        {
           get{return _accountInfo;}
        }

        private void SetAccountInfo(CommonAccountInfo accountInfo)
        {
            _accountInfo = accountInfo;
        }
    }
}
