/*
 * Serializable, immutable record of a certificate's application id and name plus two integers,
 * CertExpired and CertExpiredGap.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
	[Serializable]
	internal class CertificateSettings
	{
		private readonly string certAppId;
		private readonly string certAppName;
		private readonly int certExpired;
		private readonly int certExpiredGap;

		/// <summary>
		/// Values are stored as given with no checks, so null strings or zero and negative integers
		/// pass through unchanged.
		/// </summary>
		public CertificateSettings ( string certAppId, string certAppName, int certExpired, int certExpiredGap )
		{
			this.certAppId = certAppId;
			this.certAppName = certAppName;
			this.certExpired = certExpired;
			this.certExpiredGap = certExpiredGap;
		}

		public string CertAppId => this.certAppId;

		public string CertAppName => this.certAppName;

		public int CertExpired => this.certExpired;

		public int CertExpiredGap => this.certExpiredGap;
	}
}
