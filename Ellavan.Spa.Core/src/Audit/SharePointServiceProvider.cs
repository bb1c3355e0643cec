// Written from its callers (171 ConfigurationService, ConfigurationSynchronizer, the synchronization and
// state-in-time tasks, SitInstanceManager, ServiceHostProxy; 147 StatisticsCollector): the channels of
// the instance to the SharePoint-side services of its farm (data, audit configuration, state in time,
// group members). Each is a WCF channel made from the client endpoint of its contract in the program's
// configuration file; the wrapper closes it (or aborts it when it is faulted).
using System;
using System.ServiceModel;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations;
using IStateInTimeService = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.IStateInTimeService;

namespace Ellavan.Spa.Core.Services
{
    public interface ISharePointServiceProvider :
        ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>,
        ICreationPolicy<CustomResourceWrapper<IStateInTimeService>>,
        ICreationPolicy<CustomResourceWrapper<IGroupMembersPagedAsyncLookupService>>
    {
        CustomResourceWrapper<ISharePointDataService> GetDataService();

        CustomResourceWrapper<IConfigurationService> GetConfigurationService();

        CustomResourceWrapper<IStateInTimeService> GetStateInTimeService();
    }

    public static class ServiceHelper
    {
        public static ISharePointServiceProvider GetSharePointServiceProvider(IManagedObjectConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));
            return new SharePointServiceProvider();
        }

        /// <summary>Makes a provider each time it is asked (the tasks take a new one per run).</summary>
        public static ICreationPolicy<ISharePointServiceProvider> GetSharePointServiceProviderFactory(IManagedObjectConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));
            return new CreationPolicyAdapter<ISharePointServiceProvider>(() => GetSharePointServiceProvider(configuration));
        }

        public static ICreationPolicy<CustomResourceWrapper<IGroupMembersPagedAsyncLookupService>> GetGroupMembershipServiceProvider(IManagedObjectConfiguration configuration)
        {
            return GetSharePointServiceProvider(configuration);
        }

        /// <summary>A channel to the contract's client endpoint in the configuration file.</summary>
        public static CustomResourceWrapper<T> CreateChannel<T>()
        {
            var factory = new ChannelFactory<T>("*");
            try
            {
                var channel = factory.CreateChannel();
                return new CustomResourceWrapper<T>(channel, (resource, disposing) => Close(resource as ICommunicationObject, factory));
            }
            catch
            {
                factory.Abort();
                throw;
            }
        }

        private static void Close(ICommunicationObject channel, ChannelFactory factory)
        {
            foreach (var communicationObject in new[] { channel, factory })
            {
                if (communicationObject == null)
                    continue;
                try
                {
                    if (communicationObject.State == CommunicationState.Faulted)
                        communicationObject.Abort();
                    else
                        communicationObject.Close();
                }
                catch (CommunicationException)
                {
                    communicationObject.Abort();
                }
                catch (TimeoutException)
                {
                    communicationObject.Abort();
                }
            }
        }

        private sealed class SharePointServiceProvider : ISharePointServiceProvider
        {
            public CustomResourceWrapper<ISharePointDataService> GetDataService() => CreateChannel<ISharePointDataService>();

            public CustomResourceWrapper<IConfigurationService> GetConfigurationService() => CreateChannel<IConfigurationService>();

            public CustomResourceWrapper<IStateInTimeService> GetStateInTimeService() => CreateChannel<IStateInTimeService>();

            CustomResourceWrapper<ISharePointDataService> ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>.Create() => GetDataService();

            CustomResourceWrapper<IStateInTimeService> ICreationPolicy<CustomResourceWrapper<IStateInTimeService>>.Create() => GetStateInTimeService();

            CustomResourceWrapper<IGroupMembersPagedAsyncLookupService> ICreationPolicy<CustomResourceWrapper<IGroupMembersPagedAsyncLookupService>>.Create() => CreateChannel<IGroupMembersPagedAsyncLookupService>();
        }
    }
}
