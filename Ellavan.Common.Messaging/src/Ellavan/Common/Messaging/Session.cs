using System;

namespace Ellavan.Common.Messaging
{
    /// <summary>
    /// Session class
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Equals and GetHashCode use only this id, so it must stay unchanged while the session is
        /// a dictionary key.
        /// </summary>
        private Guid _id;

        /// <summary>
        /// Gets the session identifier
        /// </summary>
        public Guid Id
        {
            get
            {
                return _id;
            }
        }

        private void SetId( Guid value )
        {
            _id = value;
        }


        private DateTime _created;

        /// <summary>
        /// Gets the session creation date time
        /// </summary>
        public DateTime Created
        {
            get
            {
                return _created;
            }
        }

        private void SetCreated( DateTime value )
        {
            _created = value;
        }
        
        /// <summary>
        /// Refreshed by each request that finds this session. Expiry is measured from this value.
        /// </summary>
        private DateTime _accessed;

        /// <summary>
        /// Gets and sets the last activity time
        /// </summary>
        public DateTime Accessed 
        {
            get
            {
                return _accessed;
            }
            set
            {
                _accessed = value;
            }

        }

        /// <summary>
        /// Create a new instance of the session class
        /// </summary>
        /// <param name="id"></param>
        /// <param name="created"></param>
        public Session( Guid id, DateTime created )
        {
            SetId( id );
            SetCreated( created );
            // A new session counts as accessed at creation, so it gets the full expiry period.
            Accessed = created;
        }

        /// <summary>
        /// Compare class instances for equality
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals( object obj )
        {
            // Any object that is not a Session, including null, is unequal.
            var item = obj as Session;

            if( item == null )
                return false;

            return Equals( item );
        }
        /// <summary>
        /// Determines whether the specified session is equal to the current session.
        /// </summary>
        /// <param name="session">Session object to compare with the current session.</param>
        public bool Equals(Session session)
        {
            if( session == null )
                return false;

            // Created and Accessed are ignored, so two instances with the same id act as the same
            // dictionary key.
            return Id == session.Id;
        }

        /// <summary>
        /// Get class instance hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Returns the string representation of the session
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses the current culture to format the id and creation time.
            return string.Format( Resources.Common.Messaging.Session.SessionToStringFormat, Id, Created );
        }
    }
}
