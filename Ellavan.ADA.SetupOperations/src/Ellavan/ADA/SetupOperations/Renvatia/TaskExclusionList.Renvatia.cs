using System;
using Microsoft.Win32.TaskScheduler;

namespace Ellavan.ADA.SetupOperations.Renvatia
{
    /// <summary>
    /// Matches tasks registered by the product: by the task names kept in SetupMetadata, or by the
    /// Active Directory identifier in the task's author field.
    /// </summary>
    public class TaskExclusionList
    {
        public bool Check(Task task)
        {
            string name = task.Name ?? string.Empty;
            if (name.StartsWith(SetupMetadata.AtlasAdaTaskPrefix, StringComparison.OrdinalIgnoreCase)
                || name.Equals(SetupMetadata.NombaTaskName, StringComparison.OrdinalIgnoreCase)
                || name.Equals(SetupMetadata.AtlasPelvevoTaskName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            string author = task.Definition.RegistrationInfo.Author ?? string.Empty;
            return author.IndexOf(SetupMetadata.ActiveDirectoryGuid.ToString(), StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
