/*
 * Creates configuration-reporting objects and property values with standard defaults filled in.
 * Both object factories share one filler, which sets the item name and hidden flag, sets
 * ObjectGUID to the string of Guid.Empty and clears ObjectSid.
 */
using System;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.Importer.Farm
{
	public static class ConfObjectConverter
	{
		public static ConfRepComputerObject2 MakeConfComputerObject(string mpItemName, bool hidden)
		{
			ConfRepComputerObject2 result = new ConfRepComputerObject2();
			// ConfRepComputerObject2 is passed where ConfRepObject2 is expected, so the same
			// filler initialises both kinds.
			FillConfRepSoSchema(result, mpItemName, hidden);
			return result;
		}

		public static ConfRepObject2 MakeConfObject(string mpItemName, bool hidden)
		{
			ConfRepObject2 result = new ConfRepObject2();
			FillConfRepSoSchema(result, mpItemName, hidden);
			return result;
		}

		private static void FillConfRepSoSchema(ConfRepObject2 co, string mpItemName, bool hidden)
		{
			co.Item = new ConfRepItem(mpItemName);
			co.Hidden = hidden;
			co.ObjectGUID = Guid.Empty.ToString();
			co.ObjectSid = null;
		}

		public static ConfRepObjectPropertyValue MakePropertyValue(string name, string value)
		{
			// The two-argument overload uses an empty display name; both overloads pass true as
			// the third property argument.
			return MakePropertyValue(name, string.Empty, value);
		}

		public static ConfRepObjectPropertyValue MakePropertyValue(string name, string displayName, string value)
		{
			return new ConfRepObjectPropertyValue(new ConfRepObjectProperty(name, displayName, true), value);
		}
	}
}
