using Ellavan.ADA.Common.Licensing.ObjectCounters;

namespace Ellavan.ADA.Common.Licensing
{
	public enum AdMspCountingMode
	{
		MspAsIs = 0,
		OmitInMspAndInLicenseCount = 1,
		NotOmitMspUsersInLicenseCount = 2,
		// Read by MspLicencedUserCounter: MSP users are left out of the licence count only.
		OmitInLicenseCount = 3
	}

    public interface IAdObjectCounter
    {
        /// <summary>
        /// Objects are fed through Process one by one, and ObjectsCount exposes the resulting
        /// counts.
        /// </summary>
        void Process(ADObject adObject);
        ObjectsCount ObjectsCount { get; }
    }
}
