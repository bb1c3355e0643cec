/*
 * Groups batch tasks with the id of the last request. Create copies the given tasks into a new
 * list, so later changes to the source collection leave the batch unchanged, and both properties
 * can be set only there.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
	internal class TeamsCollectingBatch
	{
		private IEnumerable<TeamsCollectingBatchTask> tasks;

		private Guid lastId;

		public IEnumerable<TeamsCollectingBatchTask> Tasks
		{
			get
			{
				return tasks;
			}
			private set
			{
				tasks = value;
			}
		}

		public Guid LastId
		{
			get
			{
				return lastId;
			}
			private set
			{
				lastId = value;
			}
		}

		public static TeamsCollectingBatch Create(IEnumerable<TeamsCollectingBatchTask> tasksCollection, Guid lastRequestId)
		{
			List<TeamsCollectingBatchTask> list = new List<TeamsCollectingBatchTask>();
			list.AddRange(tasksCollection);
			TeamsCollectingBatch batch = new TeamsCollectingBatch
			{
				Tasks = list,
				LastId = lastRequestId
			};
			return batch;
		}
	}
}
