// Stands in for ActiveDs.IADsPathname of the ADSI COM interop (activeds.tlb). Only the members that
// Ellavan.Common.ActiveDirectory.DistinguishedName calls. The int arguments keep ADSI's numbering:
// set type 4 = ADS_SETTYPE_DN; format 7 = X500_DN, 8 = X500_PARENT, 11 = LEAF; display type
// 1 = FULL, 2 = VALUE_ONLY; escaped mode 1 = DEFAULT, 2 = ON, 3 = OFF, 4 = OFF_EX.
namespace ActiveDs
{
    public interface IADsPathname
    {
        int EscapedMode { get; set; }

        void Set(string bstrADsPath, int lnSetType);

        void SetDisplayType(int lnDisplayType);

        string Retrieve(int lnFormatType);

        int GetNumElements();

        string GetElement(int lnElementIndex);

        string GetEscapedElement(int lnReserved, string bstrInStr);

        void AddLeafElement(string bstrLeafElement);
    }
}
