/*
 * Keeps two in-memory tables of policy registry entries, one for User and one for Machine, each
 * loaded from and saved to its own binary pol file. OpenPolFile binds a type to a path once,
 * checks an eight-byte header and hands the bytes to Parse. Parse walks the UTF-16 body and fills
 * the dictionary keyed by lower-case "key\value". Get and Set read and replace entries, and
 * SavePolFile uses GetArray to serialize the table in the same layout and overwrite the file.
 * OpenPolFile must run for a type before Get, Set or SavePolFile, because that type's dictionary
 * and path stay null until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Audit
{
    ///<exclude/>
    public partial class PolFileManager
    {
        /// <summary>
        /// Per-type state: each dictionary maps lower-case "key\value" to its entry, and each path
        /// is set by the first OpenPolFile for that type.
        /// </summary>
        private Dictionary<string, PolValue> m_UserPolValues;
        private string m_UserPolPath;
        private Dictionary<string, PolValue> m_MachinePolValues;
        private string m_MachinePolPath;

        /// <summary>
        /// Opens pol-file
        /// </summary>
        /// <param name="path">Path to the pol file</param>
        /// <param name="type">Type of the pol file (User/Machine)</param>
        public void OpenPolFile(string path, PolType type)
        {
            if (type == PolType.User)
            {
                // Once a path is bound, later opens for that type return at once, even with
                // another path, keeping the loaded or edited entries.
                if (m_UserPolPath != null && m_UserPolPath.Length > 0)
                {
                    return;
                }

                // The fresh dictionary stays empty when the path does not exist, and SavePolFile
                // later creates the file.
                m_UserPolValues = new Dictionary<string, PolValue>();
                m_UserPolPath = path;
            }
            else
            {
                if (m_MachinePolPath != null && m_MachinePolPath.Length > 0)
                {
                    return;
                }

                m_MachinePolValues = new Dictionary<string, PolValue>();
                m_MachinePolPath = path;
            }

            if (System.IO.File.Exists(path))
            {
                byte[] value = System.IO.File.ReadAllBytes(path);

                // Rejects a file whose first eight bytes differ from the header GetArray writes.
                // By then the path and empty dictionary are already bound, so later opens for that
                // type are ignored.
                if (value[0] != (byte)'P' ||
                    value[1] != (byte)'R' ||
                    value[2] != (byte)'e' ||
                    value[3] != (byte)'g' ||
                    value[4] != (byte)0x01 ||
                    value[5] != (byte)0x00 ||
                    value[6] != (byte)0x00 ||
                    value[7] != (byte)0x00)
                {
                    throw new Exception("File is not Pol file");
                }

                Parse(value, type);
            }
        }

        /// <summary>
        /// Gets pol value with the specified key
        /// </summary>
        /// <param name="key">Key name</param>
        /// <param name="type">Pol file type (User/Machine)</param>
        /// <returns></returns>
        public PolValue Get(string key, PolType type)
        {
            // Only the argument as a whole is lower-cased, so callers must pass "key\value" in the
            // same form Set and Parse store; a missing entry gives null.
            if (GetPolCollection(type).ContainsKey(key.ToLower()))
            {
                return GetPolCollection(type)[key.ToLower()];
            }
            return null;
        }

        /// <summary>
        /// Sets pol value
        /// </summary>
        /// <param name="val">New pol value</param>
        /// <param name="type">Type of pol file (User/Machine)</param>
        public void Set(PolValue val, PolType type)
        {
            // Entry identity is the key and value name joined by a backslash and lower-cased,
            // matching Parse; the entry keeps its own casing for saving.
            string key = val.m_Key + @"\" + val.m_Value;
            key = key.ToLower();

            if (!GetPolCollection(type).ContainsKey(key))
            {
                GetPolCollection(type).Add(key, val);
            }
            else
            {
                GetPolCollection(type)[key] = val;
            }
        }

        /// <summary>
        /// Saves pol file
        /// </summary>
        /// <param name="type">Pol file type to be saved (User/Machine)</param>
        public void SavePolFile(PolType type)
        {
            // Overwrites the whole file with the serialized table, entries in dictionary
            // enumeration order.
            byte[] polValueArray = GetArray(type);

            System.IO.File.WriteAllBytes(GetPath(type), polValueArray);
        }

        /// <summary>
        /// Walks the body two bytes at a time, driven by st. '[' starts an entry, each ';' outside
        /// the data closes the current field (key, value name, type, size), and ']' closes the
        /// entry once enough data bytes have been gathered.
        /// </summary>
        private void Parse(byte[] bufferOriginal, PolType polType)
        {
            const int CONST_HEADER_SIZE = 8;

            PolValue pol = null;
            string fieldText = string.Empty;
            // Scratch space for one entry's data, sized to the whole file so any entry's data
            // fits.
            byte[] buffer = new byte[bufferOriginal.Length];
            int hy = 0;
            PolParseState st = default(PolParseState);

            // Starts after the eight-byte header; i normally advances by one UTF-16 code unit.
            for (long i = CONST_HEADER_SIZE; i < bufferOriginal.Length; i += 2)
            {
                if (bufferOriginal[i] == '[' && pol == null)
                {
                    pol = new PolValue();
                    st = PolParseState.KeyName;
                    continue;
                }

                // Inside the data field a ';' byte is data, so only the fields before it are
                // closed this way.
                if (bufferOriginal[i] == ';' && st != PolParseState.Data)
                {
                    switch (st)
                    {
                        case PolParseState.KeyName:
                            pol.m_Key = fieldText;
                            st = PolParseState.ValueName;
                            break;
                        case PolParseState.ValueName:
                            pol.m_Value = fieldText;
                            st = PolParseState.KeyType;
                            break;
                        case PolParseState.KeyType:
                            // The type and size are the four little-endian bytes just before the
                            // ';'; for example, 04 00 00 00 gives 4. Those bytes also went into
                            // fieldText, which is cleared right after.
                            pol.m_KeyType = (KeyType)((bufferOriginal[i - 1] << 24) + (bufferOriginal[i - 2] << 16) + (bufferOriginal[i - 3] << 8) + bufferOriginal[i - 4]);
                            st = PolParseState.Size;
                            break;
                        case PolParseState.Size:
                            pol.m_DataSize = ((bufferOriginal[i - 1] << 24) + (bufferOriginal[i - 2] << 16) + (bufferOriginal[i - 3] << 8) + bufferOriginal[i - 4]);
                            st = PolParseState.Data;
                            break;
                        default:
                            throw new Exception("Parsing error");
                    }

                    fieldText = string.Empty;
                    continue;
                }

                // A ']' closes the entry only once hy has reached m_DataSize, so a ']' byte inside
                // the data is kept as data.
                if (bufferOriginal[i] == ']' && hy >= pol.m_DataSize)
                {
                    int len = hy;
                    // For string types a trailing two-byte null is dropped and m_DataSize is cut
                    // to match, so stored data has no terminator and GetArray adds it back. For
                    // example, "ab" read as 6 bytes is stored as 4.
                    if ((pol.m_KeyType == KeyType.REG_SZ || pol.m_KeyType == KeyType.REG_EXPAND_SZ || pol.m_KeyType == KeyType.REG_MULTI_SZ) &&
                        len >= 2 && buffer[len - 1] == 0 && buffer[len - 2] == 0)
                    {
                        len -= 2;
                        pol.m_DataSize = len;
                    }
                    pol.m_Data = new byte[len];
                    Array.Copy(buffer, pol.m_Data, len);
                    hy = 0;
                    // A later entry with the same key and value name, in any case, replaces an
                    // earlier one.
                    GetPolCollection(polType)[pol.m_Key.ToLower() + @"\" + pol.m_Value.ToLower()] = pol;
                    pol = null;
                    fieldText = string.Empty;
                    continue;
                }

                // Copies data bytes in pairs. With an odd size the last byte is copied alone, and
                // i-- makes the next step land one byte further on, where the closing ']' starts.
                if (st == PolParseState.Data)
                {
                    buffer[hy] = bufferOriginal[i];
                    hy++;
                    if (hy < pol.m_DataSize)
                    {
                        buffer[hy] = bufferOriginal[i + 1];
                        hy++;
                    }
                    else
                    {
                        i--;
                    }
                    continue;
                }

                // Outside the data, two bytes form one little-endian UTF-16 character; nulls such
                // as the string terminators are skipped.
                char ch = Convert.ToChar((bufferOriginal[i + 1] << 8) + bufferOriginal[i]);

                if (ch != (char)0)
                {
                    fieldText += ch.ToString();
                }
            }
        }

        /// <summary>
        /// Writes the layout Parse reads: the header, then for each entry '[' key NUL ';' value
        /// name NUL ';' type ';' size ';' data ']'. Characters and delimiters are UTF-16LE and
        /// integers are four little-endian bytes.
        /// </summary>
        private byte[] GetArray(PolType polType)
        {
            ArrayList _bufList = new ArrayList();

            _bufList.Add((byte)'P');
            _bufList.Add((byte)'R');
            _bufList.Add((byte)'e');
            _bufList.Add((byte)'g');
            _bufList.Add((byte)1);
            _bufList.Add((byte)0);
            _bufList.Add((byte)0);
            _bufList.Add((byte)0);

            foreach (KeyValuePair<string, PolValue> item in GetPolCollection(polType))
            {
                PolValue pol = item.Value;

                _bufList.Add((byte)'[');
                _bufList.Add((byte)0);

                foreach (char ch in pol.m_Key)
                {
                    // Low byte then high byte, giving UTF-16LE.
                    _bufList.Add((byte)(ch & 0xFF));
                    _bufList.Add((byte)((uint)ch >> 8));
                }
                _bufList.Add((byte)0);
                _bufList.Add((byte)0);

                _bufList.Add((byte)';');
                _bufList.Add((byte)0);

                foreach (char ch in pol.m_Value)
                {
                    _bufList.Add((byte)(ch & 0xFF));
                    _bufList.Add((byte)((uint)ch >> 8));
                }
                _bufList.Add((byte)0);
                _bufList.Add((byte)0);

                _bufList.Add((byte)';');
                _bufList.Add((byte)0);

                int keytype = (int)pol.m_KeyType;
                _bufList.Add((byte)(keytype & 0xFF));
                _bufList.Add((byte)((keytype >> 8) & 0xFF));
                _bufList.Add((byte)((keytype >> 16) & 0xFF));
                _bufList.Add((byte)((keytype >> 24) & 0xFF));

                _bufList.Add((byte)';');
                _bufList.Add((byte)0);

                // For string types the written size counts the two-byte null appended after the
                // data, undoing Parse's trim; for example, m_DataSize 4 is written as 6.
                int dataSize = pol.m_DataSize;
                if (pol.m_KeyType == KeyType.REG_SZ || pol.m_KeyType == KeyType.REG_EXPAND_SZ || pol.m_KeyType == KeyType.REG_MULTI_SZ)
                {
                    dataSize += 2;
                }

                _bufList.Add((byte)(dataSize & 0xFF));
                _bufList.Add((byte)((dataSize >> 8) & 0xFF));
                _bufList.Add((byte)((dataSize >> 16) & 0xFF));
                _bufList.Add((byte)((dataSize >> 24) & 0xFF));

                _bufList.Add((byte)';');
                _bufList.Add((byte)0);

                // The size comes from m_DataSize but the bytes come from m_Data, so the two must
                // agree for Parse to read the file back.
                for (int i = 0; i < pol.m_Data.Length; i++)
                {
                    _bufList.Add((byte)pol.m_Data[i]);
                }
                if (pol.m_KeyType == KeyType.REG_SZ || pol.m_KeyType == KeyType.REG_EXPAND_SZ || pol.m_KeyType == KeyType.REG_MULTI_SZ)
                {
                    _bufList.Add((byte)0);
                    _bufList.Add((byte)0);
                }

                _bufList.Add((byte)']');
                _bufList.Add((byte)0);
            }

            //build byte array
            byte[] arr = new byte[_bufList.Count];
            // Unboxes each byte from the ArrayList into the result array.
            for (int i = 0; i < _bufList.Count; i++)
            {
                arr[i] = (byte)_bufList[i];
            }
            return arr;
        }

        /// <summary>
        /// Any type other than User selects the machine table; the result is null until OpenPolFile
        /// has run for that type.
        /// </summary>
        private Dictionary<string, PolValue> GetPolCollection(PolType polType)
        {
            Dictionary<string, PolValue> res = null;

            if (polType == PolType.User)
            {
                res = m_UserPolValues;
            }
            else
            {
                res = m_MachinePolValues;
            }

            return res;
        }

        /// <summary>
        /// Same User/Machine choice for the path, null until that type is opened.
        /// </summary>
        private string GetPath(PolType polType)
        {
            string res = null;

            if (polType == PolType.User)
            {
                res = m_UserPolPath;
            }
            else
            {
                res = m_MachinePolPath;
            }

            return res;
        }
    }
}
