/*
 * Parses the analyzer's command-line arguments in two passes over the same array. The common
 * parser runs first, and only if it succeeds are its values copied into a new AnalyzerArguments. A
 * data collection type is then read by AdSummaryArgumentsHelper.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common
{
	public class AnalyzerArguments : CommonCommandLineArguments
	{
		public AnalyzerArguments()
		{
		}

		public AnalyzerArguments(CommonCommandLineArguments commonArguments)
		{
			ContainerId = commonArguments.ContainerId;
			AuditSystemId = commonArguments.AuditSystemId;
			ScopeItemId = commonArguments.ScopeItemId;
            ScopeItemName = commonArguments.ScopeItemName;
            ErrorFileName = commonArguments.ErrorFileName;
			// Copies the extra arguments into a new list, so later changes to one list do not show
			// in the other.
			AdditionalArguments = new List<string>(commonArguments.AdditionalArguments);
		}

		private DataCollectionType _dataCollectionType;

		public DataCollectionType DataCollectionType
		{
			get { return _dataCollectionType; }
			set { _dataCollectionType = value; }
		}

		private bool _incrementalUpdateRequired;

		public bool IncrementalUpdateRequired
		{
			get { return _incrementalUpdateRequired; }
			set { _incrementalUpdateRequired = value; }
		}
	}

	public class AnalyzerArgumentsParser
	{
		public static bool TryParse(string[] args, out AnalyzerArguments arguments)
		{
			CommonCommandLineArguments commonArguments;
			if (!CommonCommandLineArgumentsParser.TryParse(args, out commonArguments))
			{
				// On failure the out value is null, so callers must check the return value before
				// using it.
				arguments = null;
				return false;
			}

			arguments = new AnalyzerArguments(commonArguments);

			// IncrementalUpdateRequired is never set here, so it stays false after parsing.
			DataCollectionType dataCollectionType;
			if (AdSummaryArgumentsHelper.TryParse(args, out dataCollectionType))
			{
				arguments.DataCollectionType = dataCollectionType;
			}
			else
			{
				// When no data collection type can be read, it falls back to RealTime and parsing
				// still succeeds.
				arguments.DataCollectionType = DataCollectionType.RealTime;
			}

			return true;
		}
	}
}
