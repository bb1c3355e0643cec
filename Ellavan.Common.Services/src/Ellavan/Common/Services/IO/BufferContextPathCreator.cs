namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Missing from the tree; written from its callers (102's summary workflows, 113's reporting
    /// agent). Keeps the bookmark files of all buffers in one directory: directory "d" and context
    /// "reader1" give "d\reader1.ctx".
    /// </summary>
    public class BufferContextPathCreator : IBufferContextPathCreator
    {
        private readonly string _directory;

        public BufferContextPathCreator(string directory)
        {
            _directory = directory;
        }

        public string CreatePath(string contextName)
        {
            return System.IO.Path.Combine(_directory, string.Format("{0}.{1}", contextName, BufferContextFileInfo.Extension));
        }
    }
}
