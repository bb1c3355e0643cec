/*
 * Queues operation keys for FileOperationForcer by merging them into the stored list; a missing
 * list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Consumer;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.OperationService.Messaging.External
{
	public class FileOperationForcerClient : IConsumer<List<OperationKey>>
	{
		private readonly IStorage<List<OperationKey>> _storage;

		public FileOperationForcerClient(IStorage<List<OperationKey>> forceStorage)
		{
			this._storage = forceStorage ?? throw new ArgumentNullException(nameof(forceStorage));
		}

		public void Put(List<OperationKey> operations)
		{
			var keys = this._storage.Load() ?? new List<OperationKey>();
			keys.AddRange(operations);
			// Distinct keeps first occurrences in order: stored [A,B] plus [B,C] saves [A,B,C].
			this._storage.Save(keys.Distinct().ToList());
		}
	}
}
