/*
 * Holds the directory-sync matcher's tuning values, mostly durations kept as integer seconds with
 * built-in defaults. Each duration has a read-only TimeSpan property computed from its seconds
 * value on every read. The TimeSpan properties are marked XmlIgnore, so XML serialization only
 * writes and reads the integer forms and the flags. The analysis type is likewise stored as an int
 * and mapped to an enum when read. ToString lists most values, one per line, for logging.
 */
using System;
using System.Xml.Serialization;
using Ellavan.ADA.Common.Settings;

namespace Ellavan.ADA.DirSyncMatcher
{
	/// <summary>
	/// Representing common collector settings.
	/// </summary>
	[Serializable]
	public class AdCollectorSettings : CommonCollectorSettings
	{
		/// <summary>
		/// LTA threshold days default value
		/// </summary>
		private int _ltaThresholdDays = 180;
		
		/// <summary>
		/// Default windows in seconds: forward 21600 (6 hours), backward 14400 (4 hours),
		/// unwanted-change offset 300 (5 minutes), user-creation events 3 seconds.
		/// </summary>
		private int _forwardMatchingSeconds = 21600;
		private int _backwardMatchingSeconds = 14400;
		private int _unwantedChangesMatchOffsetSeconds = 300;
		private int _userCreationRelatedEventsMatchingSeconds = 3;
		/// <summary>
		/// A plain count with no TimeSpan counterpart, unlike the second-based fields above.
		/// </summary>
		private int _finishedChangesCache = 5000;

		/// <summary>
		/// Measured in days with a default of 180 and no TimeSpan form. The setters here and below
		/// accept any int without range checks.
		/// </summary>
		public int LTAThresholdDays
		{
			get { return _ltaThresholdDays; }
			set { _ltaThresholdDays = value; }
		}

		public int ForwardMatchingTimeSpanSeconds
		{
			get { return _forwardMatchingSeconds; }
			set { _forwardMatchingSeconds = value; }
		}

		/// <summary>
		/// Recomputed from the seconds value on each read, so the default 21600 gives 06:00:00. A
		/// negative seconds value gives a negative TimeSpan.
		/// </summary>
		[XmlIgnore]
		public TimeSpan ForwardMatchingTime
		{
			get { return TimeSpan.FromSeconds(ForwardMatchingTimeSpanSeconds); }
		}

		public int BackwardMatchingTimeSpanSeconds
		{
			get { return _backwardMatchingSeconds; }
			set { _backwardMatchingSeconds = value; }
		}

		[XmlIgnore]
		public TimeSpan BackwardMatchingTime
		{
			get { return TimeSpan.FromSeconds(BackwardMatchingTimeSpanSeconds); }
		}

		public int UnwantedChangesAalMatchOffsetSeconds
		{
			get { return _unwantedChangesMatchOffsetSeconds; }
			set { _unwantedChangesMatchOffsetSeconds = value; }
		}

		[XmlIgnore]
		public TimeSpan UnwantedChangesAalMatchOffsetTime
		{
			get { return TimeSpan.FromSeconds(UnwantedChangesAalMatchOffsetSeconds); }
		}

		/// <summary>
		/// Public fields that are serialized directly. The first three default to true and the next
		/// three to false.
		/// </summary>
		public bool GenerateChangesFromMembershipEvents = true;
		public bool GenerateChangesFromAccountManagementEvents = true;
		public bool GenerateChangesFromAllSpecialEvents = true;
		public bool AddInformationWhenNoChanges;
		public bool RunInSingleProcess;
		public bool DisableSnaposhotPermissionUpload;

		public int UserCreationRelatedEventsMatchingSeconds
		{
			get { return _userCreationRelatedEventsMatchingSeconds; }
			set { _userCreationRelatedEventsMatchingSeconds = value; }
		}

		[XmlIgnore]
		public TimeSpan UserCreationRelatedEventsMatchTime
		{
			get { return TimeSpan.FromSeconds(UserCreationRelatedEventsMatchingSeconds); }
		}

		public int FinishedChangesCache
		{
			get { return _finishedChangesCache; }
			set { _finishedChangesCache = value; }
		}

		/// <summary>
		/// The explicit false matches the field's default value.
		/// </summary>
		public bool LightweightReportingCollection = false;

		/// <summary>
		/// Kept as an int so the XML holds a number; code should read it through
		/// EarlyBackwardAnalysisType.
		/// </summary>
		public int EarlyBackwardAnalysisTypeInt = 1;

		[XmlIgnore]
		public EarlyBackwardAnalysisTypeEnum EarlyBackwardAnalysisType
		{
			// Enum.IsDefined checks the stored int against the enum's declared values.
			get
			{
				if (Enum.IsDefined(typeof (EarlyBackwardAnalysisTypeEnum), EarlyBackwardAnalysisTypeInt))
				{
					return (EarlyBackwardAnalysisTypeEnum)EarlyBackwardAnalysisTypeInt;
				}
				else
				{
					// Any int that matches no declared member, such as a mistyped value in the
					// XML, falls back to None instead of producing an undeclared enum value.
					return EarlyBackwardAnalysisTypeEnum.None;
				}
			}
		}

		/// <summary>
		/// The default of 1800 seconds is 30 minutes. The field may be declared below its TimeSpan
		/// property because member order does not matter in C#.
		/// </summary>
		private int _securityEventWriteDelaySeconds = 1800;

		[XmlIgnore]
		public TimeSpan SecurityEventWriteDelay
		{
			get { return TimeSpan.FromSeconds(SecurityEventWriteDelaySeconds); }
		}

		public int SecurityEventWriteDelaySeconds
		{
			get { return _securityEventWriteDelaySeconds; }
			set { _securityEventWriteDelaySeconds = value; }
		}

		[XmlIgnore]
		public TimeSpan EarlyBackwardMatchingTime
		{
			get { return TimeSpan.FromSeconds(EarlyBackwardMatchingTimeSpanSeconds); }
		}

		/// <summary>
		/// The default of 1800 seconds is 30 minutes.
		/// </summary>
		private int _earlyBackwardMatchingTimeSpanSeconds = 1800;

		public int EarlyBackwardMatchingTimeSpanSeconds
		{
			get { return _earlyBackwardMatchingTimeSpanSeconds; }
			set { _earlyBackwardMatchingTimeSpanSeconds = value; }
		}


		/// <summary>
		/// The silent, failed and no-statistic DC wait times each default to 21600 seconds (6
		/// hours) and are set independently of one another.
		/// </summary>
		[XmlIgnore]
		public TimeSpan SilentDcAnalyzeWaitTime
		{
			get { return TimeSpan.FromSeconds(SilentDcAnalyzeWaitTimeSpanSeconds); }
		}

		private int _silentDcAnalyzeWaitTimeSpanSeconds = 21600;

		public int SilentDcAnalyzeWaitTimeSpanSeconds
		{
			get { return _silentDcAnalyzeWaitTimeSpanSeconds; }
			set { _silentDcAnalyzeWaitTimeSpanSeconds = value; }
		}


		[XmlIgnore]
		public TimeSpan FailedDcAnalyzeWaitTime
		{
			get { return TimeSpan.FromSeconds(FailedDcAnalyzeWaitTimeSpanSeconds); }
		}

		private int _failedDcAnalyzeWaitTimeSpanSeconds = 21600;

		public int FailedDcAnalyzeWaitTimeSpanSeconds
		{
			get { return _failedDcAnalyzeWaitTimeSpanSeconds; }
			set { _failedDcAnalyzeWaitTimeSpanSeconds = value; }
		}


		[XmlIgnore]
		public TimeSpan NoStatisticDcAnalyzeWaitTime
		{
			get { return TimeSpan.FromSeconds(NoStatisticDcAnalyzeWaitTimeSpanSeconds); }
		}

		private int _noStatisticDcAnalyzeWaitTimeSpanSeconds = 21600;

		public int NoStatisticDcAnalyzeWaitTimeSpanSeconds
		{
			get { return _noStatisticDcAnalyzeWaitTimeSpanSeconds; }
			set { _noStatisticDcAnalyzeWaitTimeSpanSeconds = value; }
		}


		/// <summary>
		/// The simplified early-backward delay and matching window each default to 1800 seconds (30
		/// minutes).
		/// </summary>
		[XmlIgnore]
		public TimeSpan SimplifiedEarlyBackwardDelay
		{
			get { return TimeSpan.FromSeconds(SimplifiedEarlyBackwardDelaySpanSeconds); }
		}

		private int _simplifiedEarlyBackwardDelaySeconds = 1800;

		public int SimplifiedEarlyBackwardDelaySpanSeconds
		{
			get { return _simplifiedEarlyBackwardDelaySeconds; }
			set { _simplifiedEarlyBackwardDelaySeconds = value; }
		}


		[XmlIgnore]
		public TimeSpan SimplifiedEarlyBackwardMatchingTime
		{
			get { return TimeSpan.FromSeconds(SimplifiedEarlyBackwardMatchingTimeSpanSeconds); }
		}

		private int _simplifiedEarlyBackwardMatchingTimeSpanSeconds = 1800;

		public int SimplifiedEarlyBackwardMatchingTimeSpanSeconds
		{
			get { return _simplifiedEarlyBackwardMatchingTimeSpanSeconds; }
			set { _simplifiedEarlyBackwardMatchingTimeSpanSeconds = value; }
		}


		/// <summary>
		/// Concatenates one line per setting, each ending in \r\n, and shows durations as seconds
		/// followed by the TimeSpan, for example "ForwardMatchingTimeSpanSeconds = 21600
		/// (ForwardMatchingTime = 06:00:00)". The analysis type is printed as the mapped enum name
		/// rather than the stored int.
		/// </summary>
		public override string ToString()
		{
			return  String.Format("LTAThresholdDays = {0} \r\n", LTAThresholdDays) +
								 String.Format("ForwardMatchingTimeSpanSeconds = {0} (ForwardMatchingTime = {1}) \r\n",
											   ForwardMatchingTimeSpanSeconds, ForwardMatchingTime) +
			                     String.Format("BackwardMatchingTimeSpanSeconds = {0} (BackwardMatchingTime = {1}) \r\n",
											   BackwardMatchingTimeSpanSeconds, BackwardMatchingTime) +
								 String.Format("FinishedChangesCache = {0}  \r\n", FinishedChangesCache) + 
			                     String.Format("AddInformationWhenNoChanges = {0} \r\n", AddInformationWhenNoChanges) +
								 String.Format("RunInSingleProcess = {0} \r\n", RunInSingleProcess) +
								 String.Format("DisableSnaposhotPermissionUpload = {0} \r\n", DisableSnaposhotPermissionUpload) +
								 String.Format("GenerateChangesFromMembershipEvents = {0} \r\n", GenerateChangesFromMembershipEvents) +
								 String.Format("GenerateChangesFromAccountManagementEvents = {0} \r\n", GenerateChangesFromAccountManagementEvents) +
			                     String.Format("LightweightReportingCollection = {0} \r\n", LightweightReportingCollection) +
								 String.Format("EarlyBackwardAnalysisType = {0} \r\n", EarlyBackwardAnalysisType) +
			                     String.Format("SecurityEventWriteDelaySeconds = {0} (SecurityEventWriteDelay = {1})\r\n", SecurityEventWriteDelaySeconds, SecurityEventWriteDelay) +
			                     String.Format("EarlyBackwardMatchingTimeSpanSeconds = {0} (EarlyBackwardMatchingTime = {1})\r\n", EarlyBackwardMatchingTimeSpanSeconds,EarlyBackwardMatchingTime) +
			                     String.Format("SilentDcAnalyzeWaitTimeSpanSeconds = {0} (SilentDcAnalyzeWaitTime = {1})\r\n", SilentDcAnalyzeWaitTimeSpanSeconds, SilentDcAnalyzeWaitTime) +
			                     String.Format("FailedDcAnalyzeWaitTimeSpanSeconds = {0} (FailedDcAnalyzeWaitTime = {1})\r\n", FailedDcAnalyzeWaitTimeSpanSeconds, FailedDcAnalyzeWaitTime) +
			                     String.Format("NoStatisticDcAnalyzeWaitTimeSpanSeconds = {0} (NoStatisticDcAnalyzeWaitTime = {1})\r\n", NoStatisticDcAnalyzeWaitTimeSpanSeconds, NoStatisticDcAnalyzeWaitTime) +
								 String.Format("SimplifiedEarlyBackwardDelaySpanSeconds = {0} (SimplifiedEarlyBackwardDelay = {1})\r\n", SimplifiedEarlyBackwardDelaySpanSeconds, SimplifiedEarlyBackwardDelay) +
								 String.Format("SimplifiedEarlyBackwardMatchingTimeSpanSeconds = {0} (SimplifiedEarlyBackwardMatchingTime = {1})\r\n", SimplifiedEarlyBackwardMatchingTimeSpanSeconds, SimplifiedEarlyBackwardMatchingTime) +
			                     String.Format("UserCreationRelatedEventsMatchingSeconds = {0}\r\n", UserCreationRelatedEventsMatchingSeconds);
		}
	}
}
