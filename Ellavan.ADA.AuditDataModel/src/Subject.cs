namespace Ellavan.ADA.AuditDataModel
{
    using System;
    using System.Collections.Generic;
    /// <summary>
    /// A serializable implementation for the ISubject interface.
    /// </summary>
    [Serializable]
    public class Subject : ISubject
    {
        /// <summary>
        /// Initiator name of actions made by the system.
        /// </summary>
        public const string SystemInitiator = "system";
        public const string Unknown = "unknown";


        string initiator = string.Empty;
        DateTime modificationTime;
        string originatingServer = string.Empty;
        long logonid;
        InformationSource source;
        List<NetworkInfo> networkInfo;


        public Subject()
        {
        }

        /// <summary>
        /// Getter for/ setter of Initiator
        /// </summary>
        public string Initiator
        {
            get => initiator;
            // Null becomes SystemInitiator, so Initiator is never null after it is set; a new
            // Subject starts with an empty string.
            set => initiator = value ?? SystemInitiator;
        }


        /// <summary>
        /// Getter for/ setter of ModificationTime
        /// </summary>
        public DateTime ModificationTime
        {
            get => modificationTime;
            set => modificationTime = value;
        }


        /// <summary>
        /// Getter for/ setter of OriginatingServer
        /// </summary>
        public string OriginatingServer
        {
            get => originatingServer;
            // Null becomes Unknown, so Equals and GetHashCode can rely on OriginatingServer not
            // being null.
            set => originatingServer = value ?? Unknown;
        }


        /// <summary>
        /// Gets or sets the ID of the logon session.
        /// If no logon session is known, 0 is returned
        /// </summary>
        public long LogonId
        {
            get => logonid;
            set => logonid = value;
        }


        /// <summary>
        /// Getter for the network info list. If it does not exist, it will be created.
        /// </summary>
        public IList<NetworkInfo> NetworkInfo
        {
            get 
            {
                // The list is created the first time it is read, so callers always get a list they
                // can add to.
                if (networkInfo == null)
                {
                    networkInfo = new List<NetworkInfo>();
                }

                return networkInfo;
            }
        }


        /// <summary>
        /// factory for creating a system initiated action
        /// </summary>
        public static Subject CreateSystemSubject()
        {
            // "system" is the same value as SystemInitiator, so IsSystem returns true for subjects
            // made here.
            return new Subject() { Initiator = "system", OriginatingServer = Unknown };
        }


        /// <summary>
        /// Returns true when this subject is a computer account.
        /// </summary>
        public bool IsComputerAccount()
        {
            if (!string.IsNullOrEmpty(initiator))
            {
                // A trailing "$" is taken as the sign of a computer account, for example
                // "HOST01$"; the check is case-sensitive only in that it looks for the literal
                // character.
                return initiator.EndsWith("$");
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Returns true when this subject is the system.
        /// </summary>
        public bool IsSystem()
        {
            if (initiator != null)
            {
                return initiator.Equals(SystemInitiator, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                return false;
            }
        }


        public override bool Equals(object obj)
        {
            if (obj is Subject subject)
            {
                return Equals(subject);
            }
            else
            {
                return false;
            }
        }


        public bool Equals(Subject subject)
        {
            // Equality uses Initiator, ModificationTime and OriginatingServer; LogonId, Source and
            // NetworkInfo are ignored, and the string fields compare without regard to case.
            if (this.Initiator.Equals(subject.Initiator, StringComparison.OrdinalIgnoreCase) && this.ModificationTime == subject.ModificationTime)
            {
                return this.OriginatingServer.Equals(subject.OriginatingServer, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                return false;
            }
        }


        public override int GetHashCode()
        {
            // Combines the same three fields Equals compares, with case-insensitive string hashes,
            // so equal subjects hash alike.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Initiator) ^ this.ModificationTime.GetHashCode() ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.OriginatingServer);
        }


        /// <summary>
        /// Getter for/ setter of Source
        /// </summary>
        public InformationSource Source
        {
            get => source;
            set => source = value;
        }


        public override string ToString()
        {
            return string.Format("{0}/{1:U}/{2} from {3}", (object)this.Initiator, (object)this.ModificationTime, (object)this.OriginatingServer, (object)this.Source);
        }
    }
}
