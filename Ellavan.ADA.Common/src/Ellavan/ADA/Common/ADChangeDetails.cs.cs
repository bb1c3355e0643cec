/*
 * Holds the details of one recorded change to a directory attribute: the property name, its old
 * and new values, flags that shape how the change is shown, and two Hashtables of who made the
 * change and where. The copy constructor duplicates an entry so it can be changed on its own, and
 * RepairWhoHastables fills a missing who-table from the where-table. GetWhere turns the
 * where-table into text through ActiveDirectoryChangesService. The UnescapedPreviousValue and
 * UnescapedCurrentValue properties pass stored values through CharacterEscaper unless a flag marks
 * them as already unescaped.
 */
namespace Ellavan.ADA.Common
{
    using System;
    using System.Collections;
    using System.DirectoryServices;
    using System.DirectoryServices.ActiveDirectory;
    using System.Diagnostics;
    using Ellavan.WW.Utils;
    using Ellavan.ADA.Common.ActiveDirectoryChangesServices;
    using Ellavan.ADA.Common.Utils;

    using System.Collections.Generic;
    using Ellavan.ADA.Common.Data;
    using Ellavan.ADA.AuditDataModel;

    [Serializable]
    public class ADChangeDetails
    {
        public string strPropName;
        public string strPropName_Full;
        public string strOldVal_Full;
        public string strOldVal;
        private bool bmk;

        public bool bOldEmpty;

        public string strNewVal;
        public bool bNewEmpty;
        public bool bMulti;
        public string WhenChanged;
        /// <summary>
        /// Keyed by string, as RepairWhoHastables shows; values written by that method are the
        /// DateTime held in when.
        /// </summary>
        public Hashtable hWhoChanged;
        public Hashtable hWhereChanged;
        /// <summary>
        /// Set to DateTime.MinValue by the default constructor, so an unset time is distinguishable
        /// from a real one.
        /// </summary>
        public DateTime when;
        public long ww_timespamp;
        public bool bDeleted;
        public bool bShowOnlyPropName;
        public bool bValuesUnknown;
        public bool bShowNotChangedValue;
        public bool bIsDirSync;
        public bool bIsExchangeAAL;
        public bool bIsExchangeParameterAAL;
        public bool bRepeat;
        public bool bProcessed;
        public ActiveDirectorySyntax ADSyntax;
        public int intObjectPath;
        public bool bFromEvent;
        public string strOmitDetail;

        public string strOldValOrigin;
        public string strNewValOrigin;

        public bool IncrementalValue { get => bmk; set => bmk = value; }

        public bool bNovalue;

        private UniqueList<Subject> subjects;

        /// <summary>
        /// Created on first read, so a new or deserialized instance never returns null here.
        /// </summary>
        public IList<Subject> Subjects
        {
            get
            {
                if (subjects == null)
                {
                    subjects = new UniqueList<Subject>();
                }
                return subjects;
            }
        }

        private bool bml;
        private bool bmm;

        /// <summary>
        /// Every string field is set to empty rather than left null, and both Hashtables are
        /// created, so the other members can read them without null checks.
        /// </summary>
        public ADChangeDetails()
        {
            strPropName = string.Empty;
            strPropName_Full = string.Empty;
            strOldVal_Full = string.Empty;
            strOldVal = string.Empty;
            strNewVal = string.Empty;
            WhenChanged = string.Empty;
            strOmitDetail = string.Empty;
            strOldValOrigin = string.Empty;
            strNewValOrigin = string.Empty;
            this.when = DateTime.MinValue;
            this.bDeleted = false;
            this.bOldEmpty = false;
            this.bNewEmpty = false;
            this.hWhoChanged = new Hashtable();
            this.bShowOnlyPropName = false;
            this.bValuesUnknown = false;
            this.bIsDirSync = false;
            this.bRepeat = false;
            this.bProcessed = false;
            this.intObjectPath = 0;
            this.hWhereChanged = new Hashtable();
            this.bFromEvent = false;
            this.bNovalue = false;
        }
        /// <summary>
        /// Copies field by field; both Hashtables are shallow-cloned, so adding or removing keys on
        /// the copy leaves the source unchanged. ADSyntax and the private flags behind
        /// IncrementalValue, IsPreviousValueUnescaped and IsCurrentValueUnescaped are not copied
        /// and keep their default values. The source's Hashtables must not be null, or Clone
        /// throws.
        /// </summary>
        public ADChangeDetails(ADChangeDetails adcd)
        {
            this.strPropName = adcd.strPropName;
            this.strPropName_Full = adcd.strPropName_Full;
            this.strOldVal_Full = adcd.strOldVal_Full;
            this.strOldVal = adcd.strOldVal;
            this.bOldEmpty = adcd.bOldEmpty;
            this.bShowNotChangedValue = adcd.bShowNotChangedValue;
            this.strNewVal = adcd.strNewVal;
            this.bNewEmpty = adcd.bNewEmpty;
            this.bMulti = adcd.bMulti;
            this.WhenChanged = adcd.WhenChanged;
            this.hWhoChanged = (Hashtable)adcd.hWhoChanged.Clone();
            this.hWhereChanged = (Hashtable)adcd.hWhereChanged.Clone();
            this.when = adcd.when;
            this.ww_timespamp = adcd.ww_timespamp;
            this.bDeleted = adcd.bDeleted;
            this.bShowOnlyPropName = adcd.bShowOnlyPropName;
            this.bValuesUnknown = adcd.bValuesUnknown;
            this.bIsDirSync = adcd.bIsDirSync;
            this.bIsExchangeAAL = adcd.bIsExchangeAAL;
            this.bIsExchangeParameterAAL = adcd.bIsExchangeParameterAAL;
            this.bRepeat = adcd.bRepeat;
            this.bProcessed = adcd.bProcessed;
            this.intObjectPath = adcd.intObjectPath;
            this.strOldValOrigin = adcd.strOldValOrigin;
            this.strNewValOrigin = adcd.strNewValOrigin;
            this.bFromEvent = adcd.bFromEvent;
            this.strOmitDetail = adcd.strOmitDetail;
            this.bNovalue = adcd.bNovalue;
            Subjects.AddRange(adcd.Subjects);
        }

        /// <summary>
        /// Runs only when the who-table exists but is empty and the where-table has entries. For
        /// example, where-keys "A" and "B" give who-entries "A" and "B", both mapped to when. Any
        /// exception, such as a non-string key failing the cast in the loop, is logged as a warning
        /// and not rethrown.
        /// </summary>
        public void RepairWhoHastables()
        {
            try
            {
                if (hWhoChanged != null && hWhoChanged.Count == 0 && hWhereChanged != null && hWhereChanged.Count > 0)
                {
                    Trace.TraceInformation("RepairWhoHasTable: Trying to repair hWhoChanged from hWhereChanged for '{0}'", strPropName_Full);
                    string strRepaired = String.Empty;
                    foreach (string o in hWhereChanged.Keys)
                    {
                        strRepaired = o;
                        this.hWhoChanged[o] = this.when;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("RepairWhoHastables: ERROR! {0}", ex.ToString());
            }
        }

        /// <summary>
        /// An empty result from the service and any exception both come back as null, so callers
        /// have one value to test for "no location".
        /// </summary>
        public string GetWhere()
        {
            try
            {
                string strResult = ActiveDirectoryChangesService.GetWhere(hWhereChanged);
                if (strResult == "")
                {
                    return null;
                }
                return strResult;
            }
            catch
            {
                return null;
            }
        }
        public override string ToString()
        {
            return string.Format("Name: '{0}'; Name_Full: '{1}'; bFromEvent: {2}; ",
                strPropName, strPropName_Full, bFromEvent) + string.Format("strOmitDetail: '{0}'; strOldVal: '{1}'; strNewVal: '{2}'; bDeleted: {3}",
                strOmitDetail, strOldVal, strNewVal, bDeleted);
        }
        /// <summary>
        /// Same as ToString but leaves out the old and new values.
        /// </summary>
        public string ToShortString()
        {
            return string.Format("Name: '{0}'; Name_Full: '{1}'; bFromEvent: {2}; ",
                strPropName, strPropName_Full, bFromEvent) + string.Format("strOmitDetail: '{0}'; bDeleted: {1}",
                strOmitDetail, bDeleted);
        }

        /// <summary>
        /// An overload, not an override of Object.Equals, so collections that use the default
        /// equality ignore it. Two entries count as equal only when their full property names
        /// match, using case-sensitive ordinal comparison, whatever their values.
        /// </summary>
        public bool Equals(ADChangeDetails obj)
        {
            ADChangeDetails adcd_1 = obj as ADChangeDetails;
            return strPropName_Full.Equals(adcd_1.strPropName_Full);
        }

        public string UnescapedPreviousValue
        {
            get
            {
                return UnescapeValue(strOldVal, IsPreviousValueUnescaped);
            }
        }

        public string UnescapedCurrentValue
        {
            get
            {
                return UnescapeValue(strNewVal, IsCurrentValueUnescaped);
            }
        }

        public bool IsPreviousValueUnescaped { get => bml; set => bml = value; }
        public bool IsCurrentValueUnescaped { get => bmm; set => bmm = value; }

        /// <summary>
        /// Null or empty input is returned unchanged, before the flag is checked. A value flagged
        /// as already unescaped is returned as stored; only the remaining values go through
        /// CharacterEscaper.UnescapeString.
        /// </summary>
        private static string UnescapeValue(string value, bool isUnescaped)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (isUnescaped)
            {
                return value;
            }

            return CharacterEscaper.UnescapeString(value);
        }
    }
}
