/*
 * Receiver settings that add three values to the shared base; SetDefault fills in the base
 * defaults first and then these.
 */
using Ellavan.Common.DcLib.Ixdevo;

namespace Ellavan.SQLA.DcLib.Ixdevo
{
	public class DcReceiverSettings : DcReceiverSettingsBase, IDcReceiverSettings
	{
		public int DocumentNameIdSource { get; set; }
		public double ConsumeStrategyFactor { get; set; }
		public int ConsumeStatsConcurrency { get; set; }

		public static DcReceiverSettings DefaultSettings
		{
			// Each read builds a new instance, so changes made by one caller never reach another.
			get
			{
				var s = new DcReceiverSettings();
				SetDefault(s);
				return s;
			}
		}

		public static void SetDefault(DcReceiverSettings dcrs)
		{
			// Runs first so the values below override the base ones, ThrowBusyException included.
			DcReceiverSettingsBase.SetDefault(dcrs);
			dcrs.ThrowBusyException = true;
			dcrs.DocumentNameIdSource = 1;
			dcrs.ConsumeStrategyFactor = 1.0d;
			dcrs.ConsumeStatsConcurrency = 10;
		}
	}
}
