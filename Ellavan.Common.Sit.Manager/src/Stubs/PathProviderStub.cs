/*
 * Builds every data path from three parts joined by the IPath implementation: the resolver's base
 * data path, a fixed Stub folder and a fixed file or folder name. For a base path B,
 * GetItemDataPath returns B combined with Stub and Item.dat.
 */
using System;
using Ellavan.Common.DataPathResolver;
using Ellavan.Common.Sit.IO;

namespace Ellavan.Common.Sit.Manager.Stubs
{
    internal class PathProviderStub : IPathProvider
    {
        private readonly IDataPathResolver dataPathResolver;
        private readonly IPath pathProvider;

        public PathProviderStub( IDataPathResolver dataPathResolver, IPath pathProvider = null )
        {
            if( dataPathResolver == null )
                throw new ArgumentNullException( nameof( dataPathResolver ) );
            this.dataPathResolver = dataPathResolver;
            // Without an explicit IPath, path joining goes through SystemPath.Instance.
            this.pathProvider = pathProvider ?? SystemPath.Instance;
        }

        public string GetContainerDataPath( )
        {
            // The base path is fetched again on every call rather than cached, so a change in what
            // the resolver returns shows up in the next path built.
            return this.pathProvider.Combine( this.dataPathResolver.GetBaseDataPath( ), "Stub", "Container.dat" );
        }

        public string GetItemDataPath( )
        {
            return this.pathProvider.Combine( this.dataPathResolver.GetBaseDataPath( ), "Stub", "Item.dat" );
        }

        public string GetOperationDataPath( )
        {
            return this.pathProvider.Combine( this.dataPathResolver.GetBaseDataPath( ), "Stub", "Operation.dat" );
        }

        public string GetOperationForcerDataPath( )
        {
            return this.pathProvider.Combine( this.dataPathResolver.GetBaseDataPath( ), "Stub", "OperationForcer.dat" );
        }

        public string GetStatusDataPath( )
        {
            return this.pathProvider.Combine( this.dataPathResolver.GetBaseDataPath( ), "Stub", "Status.dat" );
        }

        /// <summary>
        /// The last three methods name folders rather than .dat files, all under the same Stub
        /// folder as the data files.
        /// </summary>
        public string GetLocalCollectStorageFolderPath( )
        {
            return this.pathProvider.Combine( this.dataPathResolver.GetBaseDataPath( ), "Stub", "LocalCollect" );
        }

        public string GetLocalSessionStorageFolderPath( )
        {
            return this.pathProvider.Combine( this.dataPathResolver.GetBaseDataPath( ), "Stub", "LocalSession" );
        }

        public string GetRemoteSessionStorageFolderPath( )
        {
            return this.pathProvider.Combine( this.dataPathResolver.GetBaseDataPath( ), "Stub", "RemoteSession" );
        }
    }
}
