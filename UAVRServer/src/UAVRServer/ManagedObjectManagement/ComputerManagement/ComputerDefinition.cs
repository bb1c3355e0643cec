/*
 * Holds one computer's identity, configured name, source type, account and last refresh time, and
 * turns them into a ComputerState snapshot. Its own equality treats two definitions as the same
 * when the name (ignoring case) and the source type match. ComputerDefinitionUniqEquality compares
 * by unique id instead, so which rule applies depends on the collection or comparer in use.
 */
using System;
using ComputerCollectionManagement.Interfaces;
using Ellavan.UAVR.ConfigServer;
using Ellavan.UAVR.Server.Interfaces.AgentStatuses;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;

namespace UAVRServer.ManagedObjectManagement.ComputerManagement
{
    public class ComputerDefinition
    {
        private ComputerIdentity computerIdentity;

        private string initialName;

        private ComputerSourceType sourceType;

        private DateTime lastRefreshTime;

        private SecuredAccount account;

        private string computerSource;

        public ComputerIdentity ComputerIdentity { get => computerIdentity; set => computerIdentity = value; }

        public string InitialName { get => initialName; set => initialName = value; }

        public ComputerSourceType SourceType { get => sourceType; set => sourceType = value; }

        public DateTime LastRefreshTime { get => lastRefreshTime; set => lastRefreshTime = value; }

        public SecuredAccount Account { get => account; set => account = value; }

        public string ComputerSource { get => computerSource; set => computerSource = value; }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            ComputerDefinition aux = obj as ComputerDefinition;

            if (aux == null)
                return false;

            // ComputerIdentity takes no part in the comparison, so the same name from two sources
            // counts as two definitions.
            return (StringComparer.InvariantCultureIgnoreCase.Equals(this.InitialName, aux.InitialName) && this.SourceType.Equals(aux.SourceType));
        }

        public override int GetHashCode()
        {
            // The hash combines the same two parts as Equals; InitialName must not be null,
            // because StringComparer.GetHashCode rejects null.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.InitialName) ^ this.SourceType.GetHashCode();
        }
        public override string ToString()
        {
            return string.Format("({0})  uid:{1} name:{2} source:{3}", this.LastRefreshTime, this.ComputerIdentity.UniqId, this.InitialName, this.SourceType);
        }

        /// <summary>
        /// Builds a new snapshot on each read, using the source type's name as its description;
        /// like ToString, it requires ComputerIdentity to be set.
        /// </summary>
        public ComputerState State { get
            {
                return new ComputerState()
                {
                    UniqId = this.ComputerIdentity.UniqId,
                    LastRefreshTime = this.LastRefreshTime,
                    InitialName = this.InitialName,
                    ComputerSourceDescription = this.SourceType.ToString()
                };
            }
        }
    }
}
