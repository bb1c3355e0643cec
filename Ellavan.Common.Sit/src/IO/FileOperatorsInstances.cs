/*
 * Bundles four settable file-system interfaces behind IFileOperators, so callers get file, path,
 * directory and stream creation from one object whose parts can be swapped independently.
 */
namespace Ellavan.Common.Sit.IO
{
    public class FileOperatorsInstances : IFileOperators
    {
        /// <summary>
        /// Each field stays null until its setter runs, and getters return it unchecked, so assign
        /// all four before use.
        /// </summary>
        private IFile file;
        private IPath path;
        private IDirectory directory;
        private IFileStreamCreator fileStreamCreator;

        public IFile File
        {
            get { return this.file; }
            set { this.file = value; }
        }
        public IPath Path
        {
            get { return this.path; }
            set { this.path = value; }
        }
        public IDirectory Directory
        {
            get { return this.directory; }
            set { this.directory = value; }
        }
        public IFileStreamCreator FileStreamCreator
        {
            get { return this.fileStreamCreator; }
            set { this.fileStreamCreator = value; }
        }
    }
}
