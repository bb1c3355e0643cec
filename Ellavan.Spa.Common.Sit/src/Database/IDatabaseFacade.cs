/*
 * Combines historical and AIC session uploading with background task management, and adds the
 * zero-session upload and an event for it.
 */
using System;
using Ellavan.Spa.Common.Sit.UI;
using Ellavan.Spa.Common.Core.Tasks;

namespace Ellavan.Spa.Common.Sit.Database
{
	internal interface IDatabaseFacade : IHistoricalSessionsUploader, IAicSessionsUploader, IBackgroundTaskManager
	{
		void UploadZeroSession();

		event Action UpdateZeroSessionHandler;
	}
}
