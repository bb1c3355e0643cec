/*
 * Decodes a base64 mailbox audit identity string into an AuditEventExtendedInfo with a mailbox
 * GUID, an internal GUID and a counter. ParseIdentity turns the string into an IdentityRecord,
 * reading one length-prefixed block straight from a 72-byte input, or otherwise expanding the
 * bytes through a codec and reading a record kind and kind-specific fields. Parse then takes the
 * mailbox GUID from the identity or from the caller, and pulls the internal GUID and counter from
 * fixed offsets at the end of the record's raw data. The static UTF8 helpers encode and decode the
 * email and GUID strings.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Net.Mail;

namespace Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser
{
    public sealed class IdentityParser: IIdentityParser
    {
        // return UTF8 string from byte buffer
        private static string UTF8FromBytes(Byte[] buf)
        {
            // Inputs over 1000 bytes are rejected before decoding, which caps the length of any
            // decoded identity string.
            if (buf.Length > 1000)
            {
                throw new Exception("StringTooLong");
            }

            string result = Encoding.UTF8.GetString(buf, 0, buf.Length);

            return result;
        }

        // return number of bytes required to store the email string as UTF8
        // string does not include '\0' terminator
        public static int EmailAddressToByteCount(string smtpAddress)
        {
            int result = Encoding.UTF8.GetByteCount(smtpAddress);

            return result;
        }

        /// <summary>
        /// Returns the number of bytes written; Encoding.GetBytes throws ArgumentException when the
        /// bytes after index are too few for the whole string.
        /// </summary>
        public static int EmailAddressToBytes(string smtpAddress, Byte[] bytes, int index)
        {
            int result = Encoding.UTF8.GetBytes(smtpAddress, 0, smtpAddress.Length, bytes, index);

            return result;
        }

        public static Guid MailboxGuidFromBytes(Byte[] moniker)
        {
            if (moniker.Length > 50)
            {
                throw new Exception("StringTooLong");
            }
            
            // The 50-byte cap is checked first; the Guid constructor then throws FormatException
            // if the decoded text is not a GUID.
            Guid result = new Guid(Encoding.UTF8.GetString(moniker, 0, moniker.Length));

            return result;
        }

        // return number of bytes required to store the string as UTF8.
        // string should be in some form of a GUID.  we do no checking of the contents but assume someone who calls this routine
        //   will always pass in correct GUID data.
        // string does not include '\0' terminator
        public static int MailboxGuidToByteCount(string mailboxGuid)
        {
            int result = Encoding.UTF8.GetByteCount(mailboxGuid);

            return result;
        }

        // overwrite the string to UTF8 encoding into the byte buffer
        // returns number of bytes in the encoding or raises exception if not everything can fit into the buffer.
        public static int MailboxGuidToBytes(string mailboxGuid, Byte[] bytes, int index)
        {
            int result = Encoding.UTF8.GetBytes(mailboxGuid, 0, mailboxGuid.Length, bytes, index);

            return result;
        }

        /// <summary>
        /// Consumes exactly one byte so the reader sits at the raw-data length, and returns
        /// default(ClassCategory) whatever the byte is.
        /// </summary>
        private static ClassCategory ReadIdentityType(BinaryReader reader, FormatVersion format)
        {
            /////////////////////////////////////////////
            // read identity type
            reader.ReadByte();
            return default(ClassCategory);

        }// ReadIdentityType

        private static Byte[] ReadCounterGuidWithLength(BinaryReader reader, FormatVersion format)
        {
            // The length is a little-endian Int16; zero is allowed and yields an empty array, a
            // negative value throws.
            Int16 nbBytes = reader.ReadInt16();
            if (nbBytes < 0)
            {
                throw new Exception("Argument out of range"); // RangeError
            }

            // ReadBytes returns fewer bytes at end of stream instead of throwing, so the length
            // check turns a truncated buffer into an exception.
            Byte[] bytes = reader.ReadBytes(nbBytes);
            if (bytes.Length != nbBytes)
            {
                throw new Exception("BufferEmpty");
            }

            return bytes;
        }

        private static Byte[] ReadCounterGuidWithLengthGreaterThanZero(BinaryReader reader, FormatVersion format)
        {
            Int16 nbBytes = reader.ReadInt16();
            // Same as ReadCounterGuidWithLength but rejects a zero length, since the identity
            // string or GUID it feeds cannot be empty.
            if (nbBytes <= 0)
            {
                throw new Exception("BufferOverflow");
            }

            Byte[] bytes = reader.ReadBytes(nbBytes);
            if (bytes.Length != nbBytes)
            {
                throw new Exception("BufferEmpty");
            }

            return bytes;
        }

        private static void CopyByte(Byte[] sourceBytes, int sourceIndex, int count, Byte[] targetBytes, int targetIndex, Boolean reverse)
        {
            int i = 0;
            while (i < count)
            {
                // With reverse set, bytes land at targetBytes.Length - targetIndex - i and count
                // down: length 8, targetIndex 3 and count 6 fill indices 5 to 0 and leave 6 and 7
                // zero.
                targetBytes[reverse ? (targetBytes.Length - (targetIndex + i)) : (targetIndex + i)] = sourceBytes[i + sourceIndex];
                i++;
            }

        }

        public AuditEventExtendedInfo Parse(string sIdentity, Guid gdMbx)
        {
            AuditEventExtendedInfo data = null;

            try
            {
                IdentityRecord record = ParseIdentity(sIdentity);
                data = new AuditEventExtendedInfo();

                // A nonempty string from the parsed identity overrides gdMbx; kinds that set no
                // identity keep the null-string IdentityValue from the IdentityRecord constructor
                // and fall back to gdMbx.
                bool v = record.GetIdentity() != null && !string.IsNullOrEmpty(record.GetIdentity().SharedMailboxGuid());

                if (v)
                {
                    data.MailboxGuid = new Guid(record.GetIdentity().SharedMailboxGuid());
                }
                else
                {
                    data.MailboxGuid = gdMbx;
                }

                // Default, Delegate and Logon records set no raw data, so the result carries only
                // the mailbox GUID with internalGuid and Counter at their defaults.
                if (record.GetRawData() == null)
                {
                    return data;
                }

                // Read internal GUID
                byte[] gdBytes = new byte[16];
                // Raw data ends in 16 GUID bytes, 6 counter bytes and 2 trailing bytes; for 40
                // bytes the GUID starts at 40 - 24 = 16, and under 24 bytes the source index is
                // negative and the copy throws.
                CopyByte(record.GetRawData(), record.GetRawData().Length - 2 - 6 - 16, 16, gdBytes, 0, false);
                data.internalGuid = new Guid(gdBytes);

                // read counter
                byte[] cntBytes = new byte[8];
                // The 6 counter bytes are copied reversed into indices 5 to 0, turning a
                // big-endian value into little-endian with zeroed high bytes: 00 00 00 00 01 02
                // gives 0x0102 = 258.
                CopyByte(record.GetRawData(), record.GetRawData().Length - 2 - 6, 6, cntBytes, 3, true);
                using (MemoryStream memStreamCnt = new MemoryStream(cntBytes))
                using (BinaryReader cntReader = new BinaryReader(memStreamCnt))
                {
                    // BinaryReader reads Int64 little-endian, which matches the reversed layout,
                    // so the counter is at most 2^48 - 1.
                    data.Counter = cntReader.ReadInt64();
                }
            }

            catch (Exception e)
            {
                Trace.TraceError("Exception while calling Parse(): " + e.ToString());
                // The error is traced and rethrown with its original stack; callers never receive
                // a partly filled result.
                throw; // Re-throw so the Parse doesn't go on to do more stuff
            }

            return data;
        }


        /// <summary>
        /// Parses the string to return contained Id types
        /// </summary>
        /// <param name="identity">Identity string for the existing events in mailbox to be searched for</param>
        /// <returns>object containing all parsed identity structures</returns>
        private static IdentityRecord ParseIdentity(string identity)
        {
            IdentityRecord record;

            // Convert.FromBase64String throws FormatException on invalid base64, which Parse logs
            // and rethrows.
            Byte[] bytes = Convert.FromBase64String(identity);
            FormatVersion format = FormatVersion.Version1;

            record = new IdentityRecord();
            // A 72-byte input is read uncompressed as a single length-prefixed block with no
            // record kind byte, so such records carry raw data only.
            if (bytes.Length == 72)
            {
                using (MemoryStream memStreamSidEncoded = new MemoryStream(bytes))
                using (BinaryReader readerSidEncoded = new BinaryReader(memStreamSidEncoded))
                {
                    record.SetRawData(ReadCounterGuidWithLength(readerSidEncoded, format));
                }
                return record;
            }

            IBinaryExtractor extractor;
            // A leading byte of 1 marks run-length encoded data; RunLengthCodec.CopySegment starts
            // at index 1, skipping this marker.
            if (bytes[0] == 1)
            {
                extractor = new RunLengthCodec();
            }
            else
            {
                extractor = new RawCodec();
            }

            // The expansion is capped at 1024 bytes; RunLengthCodec throws once its output passes
            // the cap.
            using (MemoryStream memStream = extractor.CopySegment(bytes, 1024))
            using (BinaryReader reader = new BinaryReader(memStream))
            {
                // The first expanded byte selects the layout of the rest; an unknown value reaches
                // the default case and throws.
                record.SetRecordKind((RecordKind)reader.ReadByte());

                switch (record.GetRecordKind())
                {
                    case RecordKind.Bind:
                        // Bind carries a UTF8 identity string, then one type byte, then
                        // length-prefixed raw data, read in that order.
                        record.SetIdentity(new IdentityValue(UTF8FromBytes(ReadCounterGuidWithLengthGreaterThanZero(reader, format))));
                        record.Category = ReadIdentityType(reader, format);
                        record.SetRawData(ReadCounterGuidWithLength(reader, format));
                        break;
                    case RecordKind.Default:
                    case RecordKind.Delegate:
                        break;
                    case RecordKind.Logon:
                        // no more data
                        break;
                    case RecordKind.LogonOwner:
                    case RecordKind.LogonOther:
                        // Logon owner and other records store the mailbox GUID as UTF8 text,
                        // limited to 50 bytes, instead of an identity string.
                        record.SetIdentity(new IdentityValue(MailboxGuidFromBytes(ReadCounterGuidWithLengthGreaterThanZero(reader, format))));
                        record.Category = ReadIdentityType(reader, format);
                        record.SetRawData(ReadCounterGuidWithLength(reader, format));
                        break;
                    default:
                        throw new Exception("BufferOverflow");
                }
            }

            return record;
        }
    }
}
