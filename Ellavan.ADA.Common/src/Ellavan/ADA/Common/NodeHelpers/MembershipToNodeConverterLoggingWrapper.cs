/*
 * Wraps a membership converter so that a failure is traced and logged against the domain instead
 * of propagating, and conversion of the change carries on without membership nodes.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.AuditCore;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Properties;
using System.Diagnostics;

namespace Ellavan.ADA.Common.NodeHelpers
{
	public class MembershipToNodeConverterLoggingWrapper : IMembershipToNodeConverter
	{
		private readonly IMembershipToNodeConverter _membershipToNodeConverter;
		private readonly string _domainName;
		private readonly ILogger _logger;

		public MembershipToNodeConverterLoggingWrapper(IMembershipToNodeConverter membershipToNodeConverter, string domainName, ILogger logger)
		{
			_membershipToNodeConverter = membershipToNodeConverter;
			_domainName = domainName;
			_logger = logger;
		}

		public IEnumerable<IACNode> Convert(IChange change, ChangeMetadata metadata)
		{
			// The empty list is returned when the inner converter throws; metadata then keeps
			// whatever membership ids it already held.
			IEnumerable<IACNode> membershipNodes = new List<IACNode>();

			try
			{
				membershipNodes = _membershipToNodeConverter.Convert(change, metadata);
			}
			catch (Exception ex)
			{
				// The trace gets the full exception text, while the service log record gets only
				// the message, with Error status and the Common provider type.
				Trace.TraceError(Properties.Resources.STR_ERROR_MEMBERSHIP_REFRESH, ex.ToString());
				_logger.LogRecord(new ServiceRecord(String.Format(Properties.Resources.STR_ERROR_MEMBERSHIP_REFRESH, ex.Message), _domainName
					 , Status.Error, ChangeProviderType.Common.ToString()));
			}

			return membershipNodes;
		}

		public void Dispose()
		{
			if (_membershipToNodeConverter != null)
				_membershipToNodeConverter.Dispose();
		}
	}
}
