using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Makes the data matching parts for one log writer.
    /// </summary>
    public class DataMatcherFactory
    {
        private readonly ILogWriter _logWriter;

        public DataMatcherFactory(ILogWriter logWriter)
        {
            _logWriter = logWriter;
        }
    }
}
