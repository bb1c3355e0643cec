// Written from its caller (PolFileManager): one entry of a Registry.pol file (PReg format),
// "[key;value;type;size;data]", and the parser's states while reading one.
namespace Ellavan.ADA.Common.Audit
{
    public class PolValue
    {
        public string m_Key;
        public string m_Value;
        public KeyType m_KeyType;
        public int m_DataSize;
        public byte[] m_Data;
    }

    /// <summary>Registry value types as numbered by Windows (winnt.h).</summary>
    public enum KeyType
    {
        REG_NONE = 0,
        REG_SZ = 1,
        REG_EXPAND_SZ = 2,
        REG_BINARY = 3,
        REG_DWORD = 4,
        REG_DWORD_BIG_ENDIAN = 5,
        REG_LINK = 6,
        REG_MULTI_SZ = 7,
        REG_QWORD = 11
    }

    /// <summary>The field of a "[key;value;type;size;data]" entry the parser is in.</summary>
    internal enum PolParseState
    {
        KeyName,
        ValueName,
        KeyType,
        Size,
        Data
    }
}
