/*
 * Holds two collector options with their defaults: minimal requests switched on and the
 * UsersGroupsMembershipSplitted request type. Both properties read and write their fields without
 * any checks.
 */
namespace Ellavan.O365.AzureAd
{
	public sealed class DiffQueryCollectorSettings
	{
		private bool m_requestMinimal = true;

		private DiffQueryRequestType m_diffQueryRequestType = DiffQueryRequestType.UsersGroupsMembershipSplitted;

		public bool RequestMinimal
		{
			get
			{
				return m_requestMinimal;
			}
			set
			{
				m_requestMinimal = value;
			}
		}

		public DiffQueryRequestType DiffQueryRequestType
		{
			get
			{
				return m_diffQueryRequestType;
			}
			set
			{
				m_diffQueryRequestType = value;
			}
		}
	}
}
