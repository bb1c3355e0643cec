/*
 * Carries two Version values, one for the database and one for the product. With no constructor,
 * both are null until assigned, so read them only after checking for null.
 */
using System;

namespace Ellavan.DataClassification
{
	public class DdcMetaInformationSettings
	{
		public Version DatabaseVersion
        {
			get
            {
				return _databaseVersion;
            }
			set
            {
				_databaseVersion = value;
            }
		}

		public Version ProductVersion
        {
			get
            {
				return _productVersion;
            }
			set
            {
				_productVersion = value;
            }
		}

		private Version _databaseVersion;

		private Version _productVersion;
	}
}
