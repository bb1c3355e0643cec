/*
 * Configures the base service factory to run without real dependencies. Each override returns a
 * fixed value or a stub component, so the base class assembles a manager whose paths,
 * configuration, UI, collection, event writing and container databases all live in this process.
 */
using Ellavan.AuditCore.ConfigServer;
using Ellavan.Common.DataPathResolver;
using Ellavan.Common.Sit.Collect.Collector;
using Ellavan.Common.Sit.Configuration;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.CpuThrottling;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Manager.Configuration;
using Ellavan.Common.Sit.OperationService.Invoker;
using Ellavan.Common.Sit.OperationService.Status;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Status.EventViewer;
using Ellavan.Common.Sit.UI;
using Ellavan.Common.SitLib.Upload.UploadLocker;
using System;

namespace Ellavan.Common.Sit.Manager.Stubs
{
    public class FakeSitManagerServiceFactory : BaseSitManagerServiceFactory
    {
        protected override string AuditedSystemId => Guid.Empty.ToString();

        protected override TimeSpan LogThrottlingPeriod => TimeSpan.FromMinutes( 5 );
        protected override IConfigurationDefaults ConfigurationDefaults => Configuration.ConfigurationDefaults.Instance;
        /// <summary>
        /// Being expression-bodied, this property builds a new writer on every read. That does no
        /// harm, because the writer keeps no state.
        /// </summary>
        protected override ISitEventWriter SitEventWriter => new SitEventWriterStub( );

        protected override IPathProvider CreatePathProvider( Parameters parameters )
        {
            return new PathProviderStub( RegistryDataPathResolver.CreateInstance( ) );
        }

        protected override IConfigurationProvider CreateConfigurationProvider( Parameters parameters )
        {
            return new ConfigurationProviderStub( );
        }

        protected override IUIFacade CreateUIFacade( Parameters parameters, Tracer.ITracer tracer )
        {
            // Uses a common-context tracer named after this method, taken from the tracerFactory
            // that the base class provides.
            return new UIFacadeStub( this.tracerFactory.GetCommonContextTracer( "FakeSitManagerServiceFactory.CreateUIFacade" ) );
        }

        protected override IConverter<RawConfigurationData.ItemAndContainerNodesPair, ItemConfiguration> CreateItemConfigurationConverter( Parameters parameters )
        {
            // Every item gets the same configuration whatever node pair comes in: a null first
            // argument and a clean-snapshot configuration built from 3 and 3.
            return new FunctionConverter<RawConfigurationData.ItemAndContainerNodesPair, ItemConfiguration>( pair => new ItemConfiguration( null, new Ellavan.Common.Sit.Collect.CleanSnapshotCollectorConfiguration( 3, 3 ) ) );
        }

        protected override ICollector CreateCollectorCore( Parameters parameters )
        {
            return new CollectStub( );
        }

        protected override ICreationPolicy<Keys.ContainerKey, IContainerDatabaseFacade> CreateContainerDatabaseFacadeCreationPolicy( Parameters parameters )
        {
            // Each time the policy runs for a container key, it builds a new facade stub with that
            // key and a container-context tracer. Each stub keeps its historical sessions in its
            // own dictionary, so facade instances share no state.
            return FunctionCreationPolicy.Create<Keys.ContainerKey, IContainerDatabaseFacade>( containerKey =>
            {
                return new ContainerDatabaseFacadeStub( containerKey, this.tracerFactory.GetContainerContextTracer( containerKey, "ContainerDatabaseFacadeCreationPolicy" ) );
            } );
        }
    }
}
