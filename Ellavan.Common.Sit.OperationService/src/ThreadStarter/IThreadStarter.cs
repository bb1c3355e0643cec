/*
 * Declares how an action is launched under a given ThreadPolicy.
 */
using System;

using Ellavan.Common.Sit.OperationService.Configuration;

namespace Ellavan.Common.Sit.OperationService.ThreadStarter
{
	internal interface IThreadStarter
	{
		void StartThread(ThreadPolicy threadPolicy, Action action);
	}
}
