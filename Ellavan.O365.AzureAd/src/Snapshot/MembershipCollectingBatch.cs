/*
 * Holds a set of membership collecting tasks together with the group id passed in with them.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
   public class MembershipCollectingBatch
   {
      public IEnumerable<MembershipCollectingTask> Tasks { get; private set; }
      public Guid LastGroupId { get; private set; }

      private void SetTasks(IEnumerable<MembershipCollectingTask> tasks)
      {
         this.Tasks = tasks;
      }

      private void SetLastGroupId(Guid id)
      {
         this.LastGroupId = id;
      }

      public static MembershipCollectingBatch Create(IEnumerable<MembershipCollectingTask> tasks, Guid lastGroupId)
      {
         // Create copies the tasks into a new list, so a lazy source is enumerated once and later
         // changes to it do not reach the batch.
         var tasksList = new List<MembershipCollectingTask>();

         MembershipCollectingBatch batch = new MembershipCollectingBatch();
         tasksList.AddRange(tasks);
         batch.SetTasks(tasksList);
         batch.SetLastGroupId(lastGroupId);
         return batch;
      }
   }
}
