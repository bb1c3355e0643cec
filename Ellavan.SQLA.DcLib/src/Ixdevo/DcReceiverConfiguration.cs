/*
 * Groups the receiver settings, version validator and source selector into one settable
 * configuration object.
 */
using Ellavan.Common.DcLib;
using Ellavan.SQLA.DcLib.Core;

namespace Ellavan.SQLA.DcLib.Ixdevo
{
	public class DcReceiverConfiguration
	{
		public DcReceiverSettings Settings { get; set; }
		public IIxdevoVersionValidator IxdevoVersionValidator { get; set; }
		public VelleNoSqlSourceSelector SourceSelector { get; set; }
	}
}
