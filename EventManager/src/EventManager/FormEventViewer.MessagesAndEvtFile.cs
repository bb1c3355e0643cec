// Part of EventManager, missing from the tree and written from its callers (Program, the viewer
// itself): the licence messages the modes show, and the constructor of EvtFile, the writer of a
// Windows event log file (.evt): a 12-DWORD ELF_LOGFILE_HEADER first (rewritten with the totals in
// Close) and a 10-DWORD ELF_EOF_RECORD at the end.
using System;
using System.IO;

namespace EventManager
{
    public partial class FormEventViewer
    {
        public static readonly string LicenseExpiredMessage = "The Event Log Manager license has expired.";
        public static readonly string FreewareMessage = "This function is not available in the freeware edition of Event Log Manager.";
        public static readonly string LicenseUnavailableMessage = "No Event Log Manager license is available.";

        public partial class EvtFile
        {
            const uint HeaderSize = 0x30;
            const uint EofSize = 0x28;

            public EvtFile(string fileName, DateTime start, DateTime end)
            {
                m_start = start;
                m_end = end;
                // HeaderSize, 'LfLe', version 1.1, StartOffset, EndOffset, CurrentRecordNumber,
                // OldestRecordNumber, MaxSize, Flags, Retention, EndHeaderSize.
                ph = new uint[] { HeaderSize, 0x654c664c, 1, 1, HeaderSize, HeaderSize, 1, 0, HeaderSize + EofSize, 0, 0, HeaderSize };
                // RecordSizeBeginning, the four fixed signatures, BeginRecord, EndRecord,
                // CurrentRecordNumber, OldestRecordNumber, RecordSizeEnd.
                fh = new uint[] { EofSize, 0x11111111, 0x22222222, 0x33333333, 0x44444444, HeaderSize, HeaderSize, 1, 0, EofSize };
                fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                sw = new BinaryWriter(fs);
                foreach (uint digit in ph)
                    sw.Write(digit);
            }
        }
    }
}
