/*
 * Configuration-reporting object that adds a computer name to the base object's fields and to its
 * size estimate.
 */
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
	public class ConfRepComputerObject2 : ConfRepObject2, IConfRepComputerObject, IConfRepObject2, IConfRepObject
	{
		private string computerName;

		public string ComputerName
		{
			get
			{
				return computerName;
			}
			set
			{
				computerName = value;
			}
		}

		public override int Size
		{
			get
			{
				if (computerName != null)
				{
					// Each character of the name counts as two bytes, so a 6-character name adds
					// 12 to the base size.
					return base.Size + 2 * computerName.Length;
				}
				return base.Size;
			}
		}

		public ConfRepComputerObject2(ConfRepSession adSession, ConfRepItem adItem, string sObjectType, string sObjectName, string sObjectGUID, string sObjectPath, string sObjectSid, string sComputerName, bool hidden)
		{
			// Name and path go through the base setters, which store them as UTF-8 bytes.
			base.Session = adSession;
			base.Item = adItem;
			base.ObjectType = sObjectType;
			base.ObjectName = sObjectName;
			base.ObjectGUID = sObjectGUID;
			base.ObjectPath = sObjectPath;
			base.ObjectSid = sObjectSid;
			ComputerName = sComputerName;
			base.Hidden = hidden;
		}
	}
}
