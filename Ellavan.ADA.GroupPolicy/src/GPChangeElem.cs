/*
 * Represents one changed group policy object and adapts it to IChange for the rest of the audit
 * pipeline. Who made the change is kept as a list of Subject entries. The reporting helpers derive
 * everything from that list: the latest modification time, the servers the change came from, and
 * strings naming each distinct initiator. Clone makes a deep copy through binary serialization, so
 * the class and everything it references must stay serializable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Data;

namespace Ellavan.ADA.GroupPolicy
{
    [Serializable]
    public class GPChangeElem : ICloneable, IChange, Ellavan.Common.Services.ICloneable<IChange>
    {
        public ChangeType ctChangeType;

        public string strGPODisplayName;

        public string strGPOGuid;

        public DateTime whenChanged;

        /// <summary>
        /// Per-path changes inside this policy, each holding its own setting details.
        /// </summary>
        public List<GPChangeContainer> arrGPChangeContainer;

        private Guid membershipGuid;

        private Guid objectMembershipGuid;
        
        private Guid duplicateId;

        private string itemName;

        /// <summary>
        /// Shared by Subjects and ConstructedSubjects, so adding through either one changes the
        /// time WhenChanged reports.
        /// </summary>
        private UniqueList<Subject> subjects = new UniqueList<Subject>();

        public Guid MembershipGuid
        {
            get { return membershipGuid; }
            set { membershipGuid = value; }
        }
        
        public Guid ObjectMembershipGuid
        {
            get { return objectMembershipGuid; }
            set { objectMembershipGuid = value; }
        }

        public DateTime WhenChanged
        {
            get
            {
                // When subjects are present, the latest subject time wins and is written back into
                // the field; when there are none, whatever was last stored in whenChanged is
                // returned.
                if (this.subjects.Count > 0)
                {
                    this.whenChanged = this.subjects.Max(s => s.ModificationTime);
                }
                return whenChanged;
            }            
        }

        public IList<Subject> Subjects
        {
            get
            {
                return this.subjects;
            }
        }

        public IList<Subject> ConstructedSubjects
        {
            get { return subjects; }
        }

        public GPChangeElem()
        {
            arrGPChangeContainer = new List<GPChangeContainer>();
        }

        /// <summary>
        /// Builds a list of originating servers joined with " or ", skipping empty names and
        /// counting names that differ only in case once, so DC1, dc1 and DC2 give two entries.
        /// Returns null when there are no subjects or anything throws, and an empty string when no
        /// subject has a server.
        /// </summary>
        public string GetWhere()
        {
            try
            {
                if (Subjects.Count > 0)
                {
                    var servers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    foreach (var subject in Subjects)
                    {
                        if (string.IsNullOrEmpty(subject.OriginatingServer))
                            continue;

                        if (!servers.Contains(subject.OriginatingServer))
                            servers.Add(subject.OriginatingServer);
                    }

                    return string.Join(" or ", servers.ToArray());
                }
            }
            catch
            {
            }            
            
            return null;
        }

        /// <summary>
        /// Lists each distinct initiator separated by "; ". With two or more initiators, each entry
        /// also carries that initiator's latest modification time, converted to local time, through
        /// the mask. A single initiator is returned bare, and no subjects give an empty string.
        /// </summary>
        public string GetWhoChangedStringForSRS()
        {
            string result = string.Empty, mask;
            IEnumerable<Subject> differentSubjects = GetSubjectsBasedOnMask(this.Subjects);

            bool maskType;
            
            if (differentSubjects.Count() > 1)
            {
                mask = "{0}_AdmT: {1} UTC";
                maskType = true;
            }
            else
            {
                mask = "{0}_AdmT: {1} UTC";
                maskType = false;
            }

            foreach (Subject subject in differentSubjects)
            {
                string whoMask = subject.Initiator;

                if (maskType)
                {
                    whoMask = string.Format(mask, subject.Initiator, subject.ModificationTime.ToLocalTime());
                }
                result += string.IsNullOrEmpty(result) ? whoMask : "; " + whoMask;
            }

            return result;
        }

        /// <summary>
        /// Works like GetWhoChangedStringForSRS but uses the Modified label in the mask and ", " as
        /// the separator.
        /// </summary>
        public string GetWhoChangedString()
        {
            string result = string.Empty, mask;

            bool maskType;

            IEnumerable<Subject> differentSubjects = GetSubjectsBasedOnMask(this.Subjects);

            if (differentSubjects.Count() > 1)
            {
                mask = "{0}_Modified: {1} UTC";
                maskType = true;
            }
            else
            {
                mask = "{0}_Modified: {1} UTC";
                maskType = false;
            }

            foreach (Subject subject in differentSubjects)
            {
                string whoMask = subject.Initiator;

                if (maskType)
                {
                    whoMask = string.Format(mask, subject.Initiator, subject.ModificationTime.ToLocalTime());
                }
                result += string.IsNullOrEmpty(result) ? whoMask : ", " + whoMask;
            }

            return result;
        }

        /// <summary>
        /// Falls back to local_system whenever the formatter yields null or an empty string.
        /// </summary>
        public string GetWorkstation(SubjectFormatter formatter)
        {
            string result = string.Empty;

            result = formatter.Format(Subjects);

            if (string.IsNullOrEmpty(result))
                result = "local_system";

            return result;
        }
      
        /// <summary>
        /// Collapses subjects to one per initiator, carrying only the initiator and its latest
        /// time, so other Subject fields are left at their defaults. For example, A at 10:00, A at
        /// 11:00 and B at 09:00 give A at 11:00 and B at 09:00. The query is deferred and rebuilt
        /// on each enumeration.
        /// </summary>
        private static IEnumerable<Subject> GetSubjectsBasedOnMask(IEnumerable<Subject> subjects)
        {
            var differentSubjects = from subject in subjects
                        group subject by new 
                        { 
                            subject.Initiator
                        } 
                        into subjectsGroup 
                        select new Subject
                        {
                            Initiator = subjectsGroup.Key.Initiator,
                            ModificationTime = subjectsGroup.Max(subject => subject.ModificationTime)                            
                        };

            return differentSubjects;
        }
        
        public object Clone()
        {
            GPChangeElem objReturn = null;

            using (MemoryStream memStream = new MemoryStream())
            {
                //Create a binary formatter
                BinaryFormatter binFormatter = new BinaryFormatter();
                // Serialize throws if any object reachable from this instance is not serializable.
                binFormatter.Serialize(memStream, this);
                // Serialize leaves the position at the end of the stream, so it must be rewound
                // before Deserialize can read the copy back.
                memStream.Seek(0, SeekOrigin.Begin);
                objReturn = (GPChangeElem)binFormatter.Deserialize(memStream);
            }
            return objReturn;
        }

        #region IChange Members

        public ChangeType What
        {
            get { return ctChangeType; }
            set { ctChangeType = value; }
        }

        public string ObjectPath
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string ObjectType
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string Name
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public List<ChangeDetail> ChangeDetails
        {
            get { throw new NotImplementedException(); }
        }

        public List<ChangeObjectProperty> ObjectProperties
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region ICloneable<IChange> Members

        IChange Ellavan.Common.Services.ICloneable<IChange>.Clone()
        {
            // Returns the deep copy from Clone, viewed as IChange.
            return this.Clone() as IChange;
        }

        #endregion

        #region IChange Members

        public DateTime ModificationTime
        {
            // Goes through WhenChanged, so reading it can also update the stored whenChanged.
            get { return this.WhenChanged; }
        }

        public Guid DuplicateId
        {
            get { return duplicateId; }
            set { duplicateId = value; }
        }

        public string ItemName
        {
            get { return itemName; }
            set { itemName = value; }
        }

        #endregion
    }
}
