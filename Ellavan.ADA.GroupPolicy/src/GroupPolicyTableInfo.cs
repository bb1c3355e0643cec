/*
 * Models a table node in the group policy report tree. It holds a list of header strings and
 * treats its children that are GroupPolicySetting as the table's rows. ProcessNode passes the node
 * back to the processor's own overload for this type. The column count is the larger of the header
 * count and the widest row's Values count; the row width is stored after it is first found.
 */
using Ellavan.ADA.AuditDataModel;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.GroupPolicy
{
	public class GroupPolicyTableInfo : GroupPolicyItem
	{
		private List<string> headers = new List<string>();
        private int settingsColumnsCount = -1;

        public GroupPolicyTableInfo()
		{
		}

		public GroupPolicyTableInfo(GroupPolicyItem parent) : base(parent)
		{
		}

		public List<string> Headers
		{
			get
			{
				return this.headers;
			}
		}

		public override void ProcessNode(GroupPolicyItemsProcessor processor)
		{
			processor.ProcessNode(this);
		}

		public List<GroupPolicySetting> GetGpSetting()
		{
			// Children that are not GroupPolicySetting are skipped, so the list holds only
			// settings, in child order.
			GroupPolicySetting item = default(GroupPolicySetting);
			List<GroupPolicySetting> gpSettings = new List<GroupPolicySetting>();
			foreach (GroupPolicyItem child in base.Children)
			{
				item = child as GroupPolicySetting;
				if (item == null)
				{
					continue;
				}
				gpSettings.Add(item);
			}
			return gpSettings;
		}

		/// <summary>
		/// This lazy version filters the same children as GetGpSetting, one at a time as the caller
		/// enumerates.
		/// </summary>
		public IEnumerable<GroupPolicySetting> GpSettings()
        {
			foreach (var gpItem in base.Children)
			{
				if (gpItem is GroupPolicySetting gpSettings)
				{
					yield return gpSettings;
				}
			}
		}

		public IEnumerable<GroupPolicySetting> GpSettings1
		{
			get { return Children.Where(c => c is GroupPolicySetting).Select(c => (GroupPolicySetting)c); }
		}

		/// <summary>
		/// The value starts at -1 and is filled on the first read made while at least one setting
		/// exists. Later reads return the stored maximum without rescanning Children. With no
		/// settings it returns -1. Example: rows with 3 and 5 values give 5.
		/// </summary>
		public int SettingsColumnsCount
		{
			get
			{
				GroupPolicySetting result = default(GroupPolicySetting);
				if (settingsColumnsCount == -1)
				{
					foreach (GroupPolicySetting setting in this.GpSettings())
                    {
						result = setting;
						if (result.Values.Count > settingsColumnsCount)
						{
							settingsColumnsCount = result.Values.Count;
						}
					}
				}
				return settingsColumnsCount;
			}
		}

		public int ColumnsCount
		{
			get
			{
			    int count = Headers.Count;
                // A stored width of -1 is always smaller, so a table with no settings reports
                // Headers.Count. Example: 2 headers and a widest row of 5 values gives 5.
                return ( count > SettingsColumnsCount ) ? count : SettingsColumnsCount;
            }
		}
	}
}
