/*
 * Maps audit system identifiers to a pair of text values that are fixed when the lookup is
 * constructed. The two getters return the first or the second value of an entry, or null for an
 * identifier that is not in the table.
 */
using System.Collections.Generic;
using System;

sealed class CollectorTextLookup
{
    Dictionary<Guid, CollectorText> auditSystemsLocalizationData;

    public CollectorTextLookup()
    {
        // The table is filled once, here; no member adds or removes entries afterwards.
        Init();
    }

    public string GetFirstValueById(Guid auditSystem)
    {
        CollectorText localizationInfo;
        // TryGetValue makes an unknown identifier yield null instead of throwing
        // KeyNotFoundException.
        if (auditSystemsLocalizationData.TryGetValue(auditSystem, out localizationInfo))
        {
            return localizationInfo.GetFirstValue();
        }
        return null;
    }

    public string GetSecondValueById(Guid auditSystem)
    {
        CollectorText localizationInfo;
        if (auditSystemsLocalizationData.TryGetValue(auditSystem, out localizationInfo))
        {
            return localizationInfo.GetSecondValue();
        }
        return null;
    }

    void Init()
    {
        // Dictionary.Add throws ArgumentException on a repeated key, so each identifier may appear
        // only once or construction fails. Guid parsing ignores letter case, so upper- and
        // lower-case forms of the same identifier count as one key.
        auditSystemsLocalizationData = new Dictionary<Guid, CollectorText>();
        auditSystemsLocalizationData.Add(new Guid("{08df2cf9-1007-4c28-8afc-e926daf62673}"), new CollectorText("EllavanADTitle", "ad_luc_title"));
        auditSystemsLocalizationData.Add(new Guid("{00003D6F-1007-4218-A2E9-7D18DBCCBF2A}"), new CollectorText("EllavanOfficeTitle", "off_luc_title"));
        auditSystemsLocalizationData.Add(new Guid("{E72C118C-1007-4f35-AAB5-0BD658CC6B6E}"), new CollectorText("EllavanExchangeTitle", "exch_luc_title"));
        auditSystemsLocalizationData.Add(new Guid("{285BDBE2-1007-477d-9DF7-DB01E4B72221}"), new CollectorText("FileStorageScomText", "fs_luc_title"));
        auditSystemsLocalizationData.Add(new Guid("{28C2607B-9B9F-5587-8043-FB37452ED649}"), new CollectorText("EllavanSystemTitle", "operations"));
        // These two entries take their identifier and both texts from the string table. A value
        // that is not in a Guid format makes the constructor throw FormatException.
        auditSystemsLocalizationData.Add(new Guid(StringTable.bm(-95777613)), new CollectorText(StringTable.bm(-95777690), StringTable.bm(-95777673)));
        auditSystemsLocalizationData.Add(new Guid(StringTable.bm(-95777791)), new CollectorText(StringTable.bm(-95777740), StringTable.bm(-95776814)));
    }

    /// <summary>
    /// An immutable pair: GetFirstValue returns the first constructor argument and GetSecondValue
    /// returns the second.
    /// </summary>
    sealed class CollectorText
    {
        readonly string scomText;
        readonly string locId;

        public CollectorText(string scomText, string locId)
        {
            this.scomText = scomText;
            this.locId = locId;
        }

        public string GetFirstValue()
        {
            return scomText;
        }

        public string GetSecondValue()
        {
            return locId;
        }
    }
}
