/*
 * Serializable record of an error. The constructor sets its type, message and location. The
 * original message and the domain-difference flag stay null and false until assigned. Each
 * property reads and writes a public backing field, so the same state can be changed through
 * either one.
 */
using System;
namespace Ellavan.ADA.Common
{
    [Serializable]
    public class EllaVanError
    {
        #region Getters and Setters

        public ErrorTypes Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public string OriginalMessage
        {
            get { return _originalMessage; }
            set { _originalMessage = value; }
        }

        public bool bIsDomainDifferent
        {
            get { return _bIsDomainDifferent; }
            set { _bIsDomainDifferent = value; }
        }
        #endregion

        /// <summary>
        /// Only three of the five values are set here; the other two keep their defaults.
        /// </summary>
        public EllaVanError(ErrorTypes type, string message, string location)
        {
            _type = type;
            _message = message;
            _location = location;
        }

        // Fields
        public ErrorTypes _type;
        public string _message;
        public string _location;
        public string _originalMessage;
        public bool _bIsDomainDifferent;
    }
}
