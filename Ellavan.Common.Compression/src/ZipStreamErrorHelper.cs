using System;
using System.Runtime.InteropServices;
using System.Text;
using Ellavan.Common.Compression.Resources;
using Ellavan.Common.Compression.Zlib.MiniZip;

namespace Ellavan.Common.Compression
{
    /// <summary>
    /// Zip stream helper class that checks errors.
    /// </summary>
    internal class ZipStreamErrorHelper
    {
        /// <summary>
        /// Used as the {0} argument of each resource message format.
        /// </summary>
        private String fileName;

        public ZipStreamErrorHelper(String loadedFileName)
        {
            this.FileName = loadedFileName;
        }

        private String FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// Checks handle. Throws ZipException if handle is IntPtr.Zero.
        /// </summary>
        /// <param name="handle">Native handle.</param>
        public void CheckHandle(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                throw new ZipException(InsertFilenameInMessage(CompressionResource.InvalidFileHandle));
            }
        }

        /// <summary>
        /// Checks handle. Throws ZipException if safe handle is null or its status is invalid or closed).
        /// </summary>
        /// <param name="handle">Safe handle.</param>
        public void CheckHandle(SafeHandle handle)
        {
            if (handle == null || handle.IsInvalid || handle.IsClosed)
            {
                throw new ZipException(InsertFilenameInMessage(CompressionResource.InvalidSafeHandle));
            }
        }

        /// <summary>
        /// Checks SafeHandle by file opening operation. Throws ZipExceptionWithErrnoCode if opening fails.
        /// </summary>
        /// <param name="handle">File handle.</param>
        /// <param name="errnoCode">Errno code that returned by open operation.</param>
        /// <exception cref="ZipExceptionWithErrnoCode">If file opening operation fails.</exception>
        public void CheckOpenFileHandle(SafeHandle handle, int errnoCode)
        {
            if (handle == null || handle.IsInvalid || handle.IsClosed)
            {
                // No return code exists when the open fails, so -1 fills that slot in the message.
                throw new ZipExceptionWithErrnoCode(InsertFilenameInMessage(CompressionResource.UnableToOpenFile, -1, errnoCode), errnoCode);
            }
        }

        /// <summary>
        /// Checks operation result of writing zip archive.
        /// </summary>
        /// <param name="result">Operation result.</param>
        /// <param name="errnoCode">Errno error code.</param>
        /// <exception cref="ZipExceptionWithErrnoCode">If operation returns error.</exception>
        public void CheckWriteZipResult(int result, int errnoCode)
        {
            // Write and read count as failed on a negative result or on any nonzero errno, even
            // when the result itself is not negative.
            if (result < 0 || errnoCode != 0)
            {
                throw new ZipExceptionWithErrnoCode(InsertFilenameInMessage(CompressionResource.UnableToWriteFile, result, errnoCode), errnoCode);
            }
        }

        /// <summary>
        /// Checks operation result of reading from zip archive/file.
        /// </summary>
        /// <param name="result">Operation result.</param>
        /// <param name="errnoCode">Errno error code.</param>
        /// <exception cref="ZipExceptionWithErrnoCode">If operation returns error.</exception>
        public void CheckReadZipResult(int result, int errnoCode)
        {
            if (result < 0 || errnoCode != 0)
            {
                throw new ZipExceptionWithErrnoCode(InsertFilenameInMessage(CompressionResource.UnableToReadFile, result, errnoCode), errnoCode);
            }
        }

        /// <summary>
        /// Checks the operation result of reading file from the zip archive.
        /// </summary>
        /// <param name="result">Operation result.</param>
        /// <param name="errnoCode">Errno error code.</param>
        /// <exception cref="ZipExceptionWithErrnoCode">If operation returns error.</exception>
        public void CheckReadFileFromZipResult(int result, int errnoCode)
        {
            // Here only Z_OK is a success, so a positive result such as Z_STREAM_END also throws.
            if (result != (int)ReturnCode.Z_OK || errnoCode != 0)
            {
                throw new ZipExceptionWithErrnoCode(InsertFilenameInMessage(CompressionResource.UnableReadFileFromArchive, result, errnoCode), errnoCode);
            }
        }

        /// <summary>
        /// Checks the result of adding a file to the zip archive.
        /// </summary>
        /// <param name="result">Operation result.</param>
        /// <param name="errnoCode">Errno error code.</param>
        /// <exception cref="ZipExceptionWithErrnoCode">If operation returns error.</exception>
        public void CheckAddFileToZipResult(int result, int errnoCode)
        {
            if (result != (int)ReturnCode.Z_OK || errnoCode != 0)
            {
                throw new ZipExceptionWithErrnoCode(InsertFilenameInMessage(CompressionResource.UnableAddFileToArchive, result, errnoCode), errnoCode);
            }
        }

        /// <summary>
        /// Checks the result of closing a file from the zip archive
        /// </summary>
        /// <param name="result">Operation result.</param>
        /// <exception cref="ZipException">If operation returns error.</exception>
        public void CheckCloseFileResult(int result)
        {
            // Only the return code is checked; no errno is read for this close.
            if (result != (int)ReturnCode.Z_OK)
            {
                throw new ZipException(InsertFilenameInMessage(CompressionResource.UnableToCloseFileInArchive, result));
            }
        }

        /// <summary>
        /// Checks the result of closing an entry from the zip archive
        /// </summary>
        /// <param name="result">Operation result.</param>
        /// <param name="errnoCode">Errno error code.</param>
        /// <exception cref="ZipExceptionWithErrnoCode">If operation returns error.</exception>
        public void CheckCloseEntryResult(int result, int errnoCode)
        {
            if (result != (int)ReturnCode.Z_OK || errnoCode != 0)
            {
                throw new ZipExceptionWithErrnoCode(InsertFilenameInMessage(CompressionResource.UnableToCloseFileInArchive, result, errnoCode), errnoCode);
            }
        }

        /// <summary>
        /// Checks the result of closing a zip archive
        /// </summary>
        /// <param name="result">Operation result.</param>
        /// <param name="errnoCode">Errno error code.</param>
        /// <exception cref="ZipExceptionWithErrnoCode">If operation returns error.</exception>
        public void CheckCloseZipResult(int result, int errnoCode)
        {
            if (result != (int)ReturnCode.Z_OK || errnoCode != 0)
            {
                throw new ZipExceptionWithErrnoCode(InsertFilenameInMessage(CompressionResource.UnableToCloseFile, result, errnoCode), errnoCode);
            }
        }

        /// <summary>
        /// Checks the arguments for null and bounds.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The count.</param>
        /// <exception cref="ZipException">For null or out of bounds arguments.</exception>
        public static void CheckArguments(byte[] buffer, int offset, int length)
        {
            // Rejects null, negative offset or length, and ranges that pass the buffer end; offset
            // 4 plus length 8 on a 10-byte buffer throws. This check names no file because it is
            // static.
            if (buffer == null || offset < 0 || length < 0 || offset + length > buffer.Length)
            {
                throw new ZipException(CompressionResource.InvalidArguments);
            }
        }

        /// <summary>
        /// Inserts the filename in message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>Message with inserted filename.</returns>
        private String InsertFilenameInMessage(String message)
        {
            // The resource message must hold a {0} placeholder for the file name.
            return String.Format(message, FileName);
        }

        /// <summary>
        /// Layout: the message with the file name, a line break, then the formatted return code.
        /// </summary>
        private String InsertFilenameInMessage(String message, int returnCode)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(InsertFilenameInMessage(message)).AppendLine()
                .Append(ReturnCodeToString(message, returnCode));

            return builder.ToString();
        }

        /// <summary>
        /// Adds the errno text and the errno code, each on its own line, after the return code
        /// part; zero errno still appears, as the no-error text.
        /// </summary>
        private String InsertFilenameInMessage(String message, int returnCode, int errnoCode)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(InsertFilenameInMessage(message, returnCode)).AppendLine()
                .Append(ErrnoToPrettyMessage(errnoCode)).AppendLine()
                .Append(ErrnoToString(errnoCode))
                .ToString();

            return builder.ToString();
        }

        /// <summary>
        /// The message argument is not used here; only the return code is formatted.
        /// </summary>
        private static String ReturnCodeToString(string message, int returnCode)
        {
            string messageToAppend = String.Format(ReturnCodeResources.ReturnCode, returnCode, ReturnCodeToPrettyMessage(returnCode));
            return messageToAppend;
        }

        /// <summary>
        /// Returns Errno code as pretty message.
        /// </summary>
        /// <param name="errnoCode">Errno error code.</param>
        /// <returns>Errno message.</returns>
        private static String ErrnoToString(int errnoCode)
        {
            // A code with a named Errno member shows that name too; any other code shows only the
            // number.
            if (Enum.IsDefined(typeof(Errno), errnoCode))
            {
                return String.Format(ErrnoResources.ErrnoCodeWithEnumValue, errnoCode, (Errno)errnoCode);
            }
            return String.Format(ErrnoResources.ErrnoCode, errnoCode);
        }

        /// <summary>
        /// Returns the return code as pretty message.
        /// </summary>
        /// <param name="returnCode">The return code.</param>
        /// <returns>Return code message.</returns>
        private static String ReturnCodeToPrettyMessage(int returnCode)
        {
            // Codes with no case, for example any positive value other than Z_STREAM_END or
            // Z_NEED_DICT, give the unknown text rather than throwing.
            switch ((ReturnCode)returnCode)
            {
                case ReturnCode.Z_OK:
                    return ReturnCodeResources.Z_OK;
                case ReturnCode.Z_STREAM_END:
                    return ReturnCodeResources.Z_STREAM_END;
                case ReturnCode.Z_NEED_DICT:
                    return ReturnCodeResources.Z_NEED_DICT;
                case ReturnCode.Z_ERRNO:
                    return ReturnCodeResources.Z_ERRNO;
                case ReturnCode.Z_STREAM_ERROR:
                    return ReturnCodeResources.Z_STREAM_ERROR;
                case ReturnCode.Z_DATA_ERROR:
                    return ReturnCodeResources.Z_DATA_ERROR;
                case ReturnCode.Z_MEM_ERROR:
                    return ReturnCodeResources.Z_MEM_ERROR;
                case ReturnCode.Z_BUF_ERROR:
                    return ReturnCodeResources.Z_BUF_ERROR;
                case ReturnCode.Z_VERSION_ERROR:
                    return ReturnCodeResources.Z_VERSION_ERROR;
                case ReturnCode.UNZ_END_OF_LIST_OF_FILE:
                    return ReturnCodeResources.UNZ_END_OF_LIST_OF_FILE;
                case ReturnCode.ZIP_PARAMERROR:
                    return ReturnCodeResources.ZIP_PARAMERROR;
                case ReturnCode.ZIP_BADZIPFILE:
                    return ReturnCodeResources.ZIP_BADZIPFILE;
                case ReturnCode.ZIP_INTERNALERROR:
                    return ReturnCodeResources.ZIP_INTERNALERROR;
                case ReturnCode.UNZ_CRCERROR:
                    return ReturnCodeResources.UNZ_CRCERROR;
                default:
                    return ReturnCodeResources.ReturnCodeIsUnknown;
            }
        }

        /// <summary>
        /// Returns the Errno code as pretty message.
        /// </summary>
        /// <param name="errnoCode">The errno code.</param>
        /// <returns>Errno message.</returns>
        private static String ErrnoToPrettyMessage(int errnoCode)
        {
            switch ((Errno)errnoCode)
            {
                // Zero gets its own text because success paths may still pass errno 0 into the
                // message.
                case 0:
                    return ErrnoResources.ErrnoCodeIndicatesNoError;
                case Errno.EPERM:
                    return ErrnoResources.EPERM;
                case Errno.ENOENT:
                    return ErrnoResources.ENOENT;
                case Errno.ESRCH:
                    return ErrnoResources.ESRCH;
                case Errno.EINTR:
                    return ErrnoResources.EINTR;
                case Errno.EIO:
                    return ErrnoResources.EIO;
                case Errno.ENXIO:
                    return ErrnoResources.ENXIO;
                case Errno.E2BIG:
                    return ErrnoResources.E2BIG;
                case Errno.ENOEXEC:
                    return ErrnoResources.ENOEXEC;
                case Errno.EBADF:
                    return ErrnoResources.EBADF;
                case Errno.ECHILD:
                    return ErrnoResources.ECHILD;
                case Errno.EAGAIN:
                    return ErrnoResources.EAGAIN;
                case Errno.ENOMEM:
                    return ErrnoResources.ENOMEM;
                case Errno.EACCES:
                    return ErrnoResources.EACCES;
                case Errno.EFAULT:
                    return ErrnoResources.EFAULT;
                case Errno.EBUSY:
                    return ErrnoResources.EBUSY;
                case Errno.EEXIST:
                    return ErrnoResources.EEXIST;
                case Errno.EXDEV:
                    return ErrnoResources.EXDEV;
                case Errno.ENODEV:
                    return ErrnoResources.ENODEV;
                case Errno.ENOTDIR:
                    return ErrnoResources.ENOTDIR;
                case Errno.EISDIR:
                    return ErrnoResources.EISDIR;
                case Errno.EINVAL:
                    return ErrnoResources.EINVAL;
                case Errno.ENFILE:
                    return ErrnoResources.ENFILE;
                case Errno.EMFILE:
                    return ErrnoResources.EMFILE;
                case Errno.ENOTTY:
                    return ErrnoResources.ENOTTY;
                case Errno.EFBIG:
                    return ErrnoResources.EFBIG;
                case Errno.ENOSPC:
                    return ErrnoResources.ENOSPC;
                case Errno.ESPIPE:
                    return ErrnoResources.ESPIPE;
                case Errno.EROFS:
                    return ErrnoResources.EROFS;
                case Errno.EMLINK:
                    return ErrnoResources.EMLINK;
                case Errno.EPIPE:
                    return ErrnoResources.EPIPE;
                case Errno.EDOM:
                    return ErrnoResources.EDOM;
                case Errno.ERANGE:
                    return ErrnoResources.ERANGE;
                case Errno.EDEADLK:
                    return ErrnoResources.EDEADLK;
                case Errno.ENAMETOOLONG:
                    return ErrnoResources.ENAMETOOLONG;
                case Errno.ENOLCK:
                    return ErrnoResources.ENOLCK;
                case Errno.ENOSYS:
                    return ErrnoResources.ENOSYS;
                case Errno.ENOEMPTY:
                    return ErrnoResources.ENOEMPTY;
                case Errno.EILSEQ:
                    return ErrnoResources.EILSEQ;
                case Errno.STRUNCATE:
                    return ErrnoResources.STRUNCATE;
                default:
                    return ErrnoResources.ErrnoCodeIsUnknown;
            }
        }
    }
}
