using System;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    /// <summary>
    /// Indicates that value of some database id exceeds its maximally allowed value.
    /// </summary>
    [Serializable]
    public class DatabaseIdExceededException : Exception
    {
        /// <summary>
        /// These fields are not written to serialization data, so they are lost if the exception
        /// crosses a serialization boundary.
        /// </summary>
        private readonly int idValue;
        private readonly int maxIdValue;
        private readonly string parameterName;

        /// <summary>
        /// Instantiates a new instance of DatabaseIdExceededException class.
        /// </summary>
        public DatabaseIdExceededException( int idValue, int maxIdValue, string parameterName )
            : base(null)
        {
            this.idValue = idValue;
            this.maxIdValue = maxIdValue;
            this.parameterName = parameterName;
        }

        /// <summary>
        /// Gets id value.
        /// </summary>
        public int IdValue
        {
            get { return idValue; }
        }

        /// <summary>
        /// Gets maximum allowed id value.
        /// </summary>
        public int MaxIdValue
        {
            get { return maxIdValue; }
        }

        /// <summary>
        /// Gets id name.
        /// </summary>
        public string ParameterName
        {
            get { return parameterName; }
        }

        public override string ToString()
        {
            // Example: an id of 70000 with a limit of 65535 for "SessionId" gives "Id=[70000],
            // MaxIdValue=[65535], ParameterName=[SessionId], Content=[...]".
            string s = string.Format(
                "Id=[{0}], MaxIdValue=[{1}], ParameterName=[{2}], Content=[{3}]",
                idValue, maxIdValue, parameterName, base.ToString());
            return s;
        }
    }
}
