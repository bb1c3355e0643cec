/*
 * Holds the common, Exchange server and group policy conveyor settings handed to its constructor
 * and exposes each through a read-only property.
 */
namespace Ellavan.ADA.Workflow.Common
{
	/// <summary>
	/// The private setters are called only from the constructor, so the three values cannot change
	/// after construction; null arguments are stored as given, with no checks.
	/// </summary>
	public class ProductConveyorSettingsContainer
	{
		private ExchangeServersConveyorSettings _exchangeServerSettings;
		private GroupPolicyConveyorSettings _groupPolicySettings;
		private ConveyorSettings _commonSettings;

		public ProductConveyorSettingsContainer(ConveyorSettings CommonSettings, ExchangeServersConveyorSettings ExchangeServerSettings, GroupPolicyConveyorSettings GroupPolicySettings)
		{
			SetCommonSettings(CommonSettings);
			SetExchangeServerSettings(ExchangeServerSettings);
			SetGroupPolicySettings(GroupPolicySettings);
		}

		public ExchangeServersConveyorSettings ExchangeServerSettings
		{
			get
			{
				return _exchangeServerSettings;
			}
		}

		private void SetExchangeServerSettings(ExchangeServersConveyorSettings exchangeServerSettings)
		{
			_exchangeServerSettings = exchangeServerSettings;
		}

		public GroupPolicyConveyorSettings GroupPolicySettings
		{
			get
			{
				return _groupPolicySettings;
			}
		}

		private void SetGroupPolicySettings(GroupPolicyConveyorSettings groupPolicySettings)
		{
			_groupPolicySettings = groupPolicySettings;
		}

		public ConveyorSettings CommonSettings
		{
			get
			{
				return _commonSettings;
			}
		}

		private void SetCommonSettings(ConveyorSettings commonSettings)
		{
			_commonSettings = commonSettings;
		}
	}
}
