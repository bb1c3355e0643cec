/*
 * Keeps string properties in a three-level map of section, then id, then property name, and saves
 * it to or loads it from an XML file. AddData creates missing section and id maps when needed and
 * overwrites a property that already exists. The GetData overloads and GetSectionIDs return null
 * instead of throwing when a section or id is absent. ReadFromXml loads a saved map, and
 * MergeStorage copies in another instance's sections.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Common.Services.Collections;
using Ellavan.Common.Services.IO;
using EllaVanLib;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    public class SimpleStorage
    {
        #region structures

        /// <summary>
        /// The outer key is the section, the middle key is the id, and the inner map goes from
        /// property name to value. ReadFromXml replaces this whole field with the deserialized map.
        /// </summary>
        SerializableDictionary<string, SerializableDictionary<string, SerializableDictionary<string, string>>> m_oMain = new SerializableDictionary<string, SerializableDictionary<string, SerializableDictionary<string, string>>>();

        #endregion

        #region methods

        public SimpleStorage()
        {

        }

        public void AddData(string section, string id, string propname, string propvalue)
        {
            if (!m_oMain.Keys.Contains(section))
                m_oMain.Add(section, new SerializableDictionary<string, SerializableDictionary<string, string>>());

            var oDictSection = m_oMain[section];

            if (!oDictSection.Keys.Contains(id))
                oDictSection.Add(id, new SerializableDictionary<string, string>());

            // Setting an existing property replaces its value: AddData("s","1","Name","a")
            // followed by AddData("s","1","Name","b") leaves Name as b.
            if (oDictSection[id].ContainsKey(propname))
                oDictSection[id][propname] = propvalue;
            else
                oDictSection[id].Add(propname, propvalue);
        }

        /// <summary>
        /// Each pair goes through the four-argument overload, so properties already on the id are
        /// overwritten and those not in dictPropValues are kept.
        /// </summary>
        public void AddData(string section, string id, SerializableDictionary<string, string> dictPropValues)
        {
            foreach (var propname in dictPropValues.Keys)
            {
                AddData(section, id, propname, dictPropValues[propname]);
            }
        }

        public Dictionary<string, string> GetData(string section, string id)
        {
            if (!m_oMain.Keys.Contains(section))
                return null;

            var oDictSection = m_oMain[section];
            if (!oDictSection.Keys.Contains(id))
                return null;

            return oDictSection[id];
        }

        /// <summary>
        /// Returns null both when the section or id is absent and when the id lacks the property,
        /// so callers can't tell these cases apart.
        /// </summary>
        public string GetData(string section, string id, string prop)
        {
            var oResult = GetData(section, id);
            if (oResult != null)
                if (oResult.ContainsKey(prop))
                    return oResult[prop];

            return null;
        }

        public List<string> GetSections()
        {
            return m_oMain.Keys.ToList();
        }

        public List<string> GetSectionIDs(string section)
        {
            if (!m_oMain.Keys.Contains(section))
                return null;

            return m_oMain[section].Keys.ToList();
        }

        public void SaveToXml(string sFile)
        {
            string sXML = XmlUtility.Obj2XmlStr(m_oMain);
            XmlUtility.WriteToFile(sXML, sFile);
        }

        static public SimpleStorage ReadFromXml(string sFile)
        {
            var oResult = new SimpleStorage();

            // A missing file yields an empty storage rather than an error.
            if (File.Exists(sFile))
                oResult.m_oMain = XmlUtility.XmlStr2Obj<SerializableDictionary<string, SerializableDictionary<string, SerializableDictionary<string, string>>>>(XmlUtility.ReadFromFile(sFile));

            return oResult;
        }

        public void MergeStorage(SimpleStorage storage)
        {
            foreach (var oPair in storage.m_oMain)
            {
                if (!m_oMain.ContainsKey(oPair.Key))
                {
                    m_oMain.Add(oPair.Key, oPair.Value);
                    continue;
                }

                // An existing section is replaced as a whole, not merged by id. If this storage
                // has section s with ids 1 and 2 and the other has s with only id 3, s ends up
                // with only id 3. The stored section map is the other storage's own object.
                m_oMain[oPair.Key] = oPair.Value;
            }
        }

        #endregion


    }

}
