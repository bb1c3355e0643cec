using System;
using System.IO;
using Ellavan.Common.Services.Time;
using Ellavan.ADA.ExchangeServer;

namespace Ellavan.ADA.ExchangeServer
{
    /// <summary>
    /// Represent a file that contains audit logs.
    /// </summary>
    [Serializable]
    public sealed class AuditLogEventFile : IComparable<AuditLogEventFile>
    {
        private string fileName;

        private DateTime startTime;

        private DateTime endTime;

        private string computer;

        private DateTime timeWritten;

        /// <summary>
        /// Tries to parse file names in the format "PUblicDB_145df54_345_6939da.cfg".
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        /// <returns>Returns a new <see cref="AuditLogEventFile"/> instance or <c>null</c>.</returns>
        public static AuditLogEventFile Parse(string fileName)
        {
            var eventFile = DoParse(fileName);
            if (eventFile == null)
            {
                throw new FormatException(string.Format(CmdletStrings.InvalidExchangeAuditLogEventFileName, fileName));
            }

            return eventFile;
        }

        /// <summary>
        /// Tries to parse file names in the format "PUblicDB_145df54_345_6939da.cfg".
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="eventFile">Receives a new <see cref="AuditLogEventFile"/> instance.</param>
        /// <returns>True if succeeded.</returns>
        public static bool TryParse(string fileName, out AuditLogEventFile eventFile)
        {
            eventFile = DoParse(fileName);
            return eventFile != null;
        }

        private static AuditLogEventFile DoParse(string fileName)
        {
            string computer;
            DateTime startDate, endDate, timeWritten;

            var name = fileName;

            if (!TryGetEventFileData(name, out computer, out startDate, out endDate, out timeWritten))
            {
                return null;
            }

            var eventFile = new AuditLogEventFile();
            eventFile.SetComputer(computer);
            eventFile.SetStartTime(startDate);
            eventFile.SetEndTime(endDate);
            eventFile.SetFileName(fileName);
            eventFile.SetTimeWritten(timeWritten);
            return eventFile;
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        public string FileName
        {
            get { return this.fileName; }
        }

        private void SetFileName(string value)
        {
            this.fileName = value;
        }

        /// <summary>
        /// Gets the starting time of audit log events in the file.
        /// </summary>
        public DateTime StartTime
        {
            get { return this.startTime; }
        }

        private void SetStartTime(DateTime value)
        {
            this.startTime = value;
        }

        /// <summary>
        /// Gets the ending time of audit log events in the file.
        /// </summary>
        public DateTime EndTime
        {
            get { return this.endTime; }
        }

        private void SetEndTime(DateTime value)
        {
            this.endTime = value;
        }

        /// <summary>
        /// Gets the name of the computer on which audit logs were collected.
        /// </summary>
        public string Computer
        {
            get { return this.computer; }
        }

        private void SetComputer(string value)
        {
            this.computer = value;
        }

        /// <summary>
        /// Gets the timestamp when the file was created.
        /// </summary>
        public DateTime TimeWritten
        {
            get { return this.timeWritten; }
        }

        private void SetTimeWritten(DateTime value)
        {
            this.timeWritten = value;
        }

        /// <inheritdoc/>
        public int CompareTo(AuditLogEventFile other)
        {
            return this.EndTime.CompareTo(other.EndTime);
        }

        private static bool TryGetEventFileData(string file, out string computer, out DateTime timeWritten, out DateTime fromDate, out DateTime toDate)
        {
            computer = string.Empty;
            timeWritten = DateTime.MinValue;
            fromDate = DateTime.MinValue;
            toDate = DateTime.MinValue;
            /* Filename looks like (PublicDB_48a76a14_48a76a12_487e0933.log) :
            * 1 : server name 
            * 2 : hex of created time
            * 3 : hex of event from date time
            * 4 : hex of event to date time
            */
            string[] arrNameParts = Path.GetFileNameWithoutExtension(file).Split(new char[] { '_' });
            if (arrNameParts.Length < 4)
            {
                return false;
            }

            computer = arrNameParts[0];
            try
            {
                UInt32 baseDateContainer = Convert.ToUInt32(arrNameParts[1], 16);
                timeWritten = DateTimeFunctions.DWORDToTime(baseDateContainer);
                baseDateContainer = Convert.ToUInt32(arrNameParts[2], 16);
                fromDate = DateTimeFunctions.DWORDToTime(baseDateContainer);
                baseDateContainer = Convert.ToUInt32(arrNameParts[3], 16);
                toDate = DateTimeFunctions.DWORDToTime(baseDateContainer);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }
    }
}
