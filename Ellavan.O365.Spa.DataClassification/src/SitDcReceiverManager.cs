using System;

using Common.Logging;

using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.DcLib.Storage;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.DataClassification
{
	/// <summary>
	/// This class manages a single instance of ISpDcReceiver and related objects
	/// [Configuration, Document, Sourcelist, ..]
	/// </summary>
	/// <remarks>
	/// Relevant host/service is responsible for creating an instance of this object and perform periodic GetDcReceiverIfEnabled calls
	/// and shutting down and reconfiguring the object whenever necessary
	/// </remarks>
	public class SitDcReceiverManager : DcReceiverManagerBase<SitSpDocumentOmitList>
    {
		public SitDcReceiverManager(IDcReceiverFactory dcReceiverFactory, string managedObject, string ixdevoVersionsFileName,
			ILockPolicy lockPolicy, bool enableConfigurationLogging)
			: base(dcReceiverFactory, managedObject, ixdevoVersionsFileName, lockPolicy, LogManager.GetLogger(Core.LoggerName.Sit), enableConfigurationLogging)
		{
		}

		/// <summary>
		/// Runs the caller's configuration update first, so a configuration staged by it is picked
		/// up by the GetDcReceiverIfEnabled call that follows. The result may be null.
		/// </summary>
		public ISpDcReceiver GetOrCreateDcReceiverIfEnabled(Action<SitDcReceiverManager> updateConfiguration,
			Action startDcReceiving)
		{
			updateConfiguration(this);
			var result = GetDcReceiverIfEnabled(startDcReceiving);
			return result;
		}

		protected override SpDocumentOmitBase<SitSpDocumentOmitList> CreateDocumentOmit()
		{
			// A new omit set is created once per manager, on the first configuration update.
			return new SitSpDocumentOmit();
		}
	}
}
