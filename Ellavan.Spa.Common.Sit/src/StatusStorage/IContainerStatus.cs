/*
 * Extends the status client per container with failures and warnings from zero-session and
 * historical session imports. Container-wide entries take only the exception, while item entries
 * add the item name and HostItemKey. Every historical entry also carries the session DateTime,
 * which the zero-session entries lack.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage
{
    using System;
    using Ellavan.Spa.Common.Core.Configurations;

    internal interface IContainerStatus : IStatusClient
    {
        void AddZeroSessionImportContainerFailed(Exception error);

        void AddHistoricalSessionImportContainerFailed(Exception error, DateTime sessionDateTime);
        
        void AddZeroSessionImportItemFailed(Exception error, string itemName, HostItemKey itemKey);
        
        void AddZeroSessionImportItemWarning(Exception warning, string itemName, HostItemKey itemKey);

        void AddHistoricalSessionImportItemFailed(Exception error, string itemName, HostItemKey itemKey, DateTime sessionDateTime);
        
        void AddHistoricalSessionImportItemWarning(Exception warning, string itemName, HostItemKey itemKey, DateTime sessionDateTime);
    }
}
