/*
 * Uploads an AIC session, and deletes the AIC hosts it is given.
 */
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.Database
{
	public interface IAicSessionsUploader
	{
		void UploadAicSession();

		void DeleteAicHosts(IEnumerable<string> hosts);
	}
}
