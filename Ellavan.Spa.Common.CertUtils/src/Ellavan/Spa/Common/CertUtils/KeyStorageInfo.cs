/*
 * Immutable holder for where a key is stored: provider name and type, container name and user or
 * machine scope, all fixed by the constructor. CertEnroller and SignHelper build their own
 * instance from any IKeyStorageInfo they receive. A provider type of 0 sends them down the CNG
 * path.
 */
namespace Ellavan.Spa.Common.CertUtils
{
    using Ellavan.Spa.Common.CertUtils.Enrollment;
    using System;

    public class KeyStorageInfo : IKeyStorageInfo, ICloneable
    {
        private readonly bool useMachinestore;
        private readonly string containerName;
        private readonly string keyStorageProvider;
        private readonly int keyStorageProviderType;

        public KeyStorageInfo(string keyStorageProviderName, int keyStorageProviderType, string containerName, bool useMachinestore)
        {
            this.keyStorageProvider = keyStorageProviderName;
            this.keyStorageProviderType = keyStorageProviderType;
            this.containerName = containerName;
            this.useMachinestore = useMachinestore;
        }

        public bool UseMachineStore
        {
            get
            {
                return this.useMachinestore;
            }
        }

        public string ContainerName
        {
            get
            {
                return this.containerName;
            }
        }

        public string KeyStorageProviderName
        {
            get
            {
                return this.keyStorageProvider;
            }
        }

        public int KeyStorageProviderType
        {
            get
            {
                return this.keyStorageProviderType;
            }
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy, which is a full copy here because every field is a
        /// readonly string, int or bool.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
