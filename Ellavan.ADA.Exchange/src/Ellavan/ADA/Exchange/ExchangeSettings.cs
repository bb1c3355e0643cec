/*
 * Holds the settings types for the mail-server audited system, plus PropVal, a small rule engine
 * that turns raw property values into display text. The PropVal constructor reads a rule file line
 * by line. A PropertyRuleParser turns each rule line into a RuleEntry and stores the entries in a
 * Hashtable under the lowered key text, giving the lines of one $when block a shared priority
 * number. GetDisplayPropertyValue finds the stored key that matches a property key by wildcard,
 * checks each of its rules against the value through PrepareAction and IsPointConditions, and
 * joins the texts of passing rules with commas.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Resources;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Ellavan.ADA.Exchange
{
    public class ExchangeAuditSystemSettings : AuditSystemCommonSettings
    {
        public ExchangeAuditSystemSettings() : base(ExchangeSettings.ExchangAuditedSystemGuid)
        {
        }
        private bool nonOwnerMailboxAccessAuditEnabled;
        public bool NonOwnerMailboxAccessAuditEnabled { get { return nonOwnerMailboxAccessAuditEnabled; } set { nonOwnerMailboxAccessAuditEnabled = value; } }

        private bool nombaMailboxOwnersNotificationEnabled;
        public bool NombaMailboxOwnersNotificationEnabled { get { return nombaMailboxOwnersNotificationEnabled; } set { nombaMailboxOwnersNotificationEnabled = value; } }

        private bool nombaNotifyOnlySelectedUsers;
        public bool NombaNotifyOnlySelectedUsers { get { return nombaNotifyOnlySelectedUsers; } set { nombaNotifyOnlySelectedUsers = value; } }

        /// <summary>
        /// Exposed without a setter; SetNotifyUsers swaps the list object itself, so a reference
        /// read earlier from NotifyUsersList keeps pointing at the old list.
        /// </summary>
        private List<MailAddressInfo> notifyUsersList = new List<MailAddressInfo>();
        public List<MailAddressInfo> NotifyUsersList { get { return notifyUsersList; } }

        void SetNotifyUsers(List<MailAddressInfo> value)
        {
            notifyUsersList = value;
        }
    }
    public class ExchangeSettings : ActiveDirectoryCommonSettings
    {
        /// <summary>
        /// ExchangeAuditSystemSettings passes this same value to its base class, and
        /// ExchangeSettingsProvider reuses it.
        /// </summary>
        public static readonly Guid ExchangAuditedSystemGuid = new Guid("{FD9992AF-65F1-4A23-85FF-B5916C250A23}");
         


        private ExchangeAuditSystemSettings auditSystemSettings;
        public ExchangeAuditSystemSettings AuditSystemSettings { get { return auditSystemSettings; } }
        /// <summary>
        /// The constructor always creates the audit-system settings, so AuditSystemSettings and the
        /// base-typed AuditSystemCommonSettings both return that same non-null object.
        /// </summary>
        public ExchangeSettings() : base()
        {
            SetAuditSystemSettings(new ExchangeAuditSystemSettings());
        }
        void SetAuditSystemSettings (ExchangeAuditSystemSettings value)
        {
            auditSystemSettings = value;
        }
        public override AuditSystemCommonSettings AuditSystemCommonSettings => AuditSystemSettings;
    }
    /// <summary>
    /// Класс для работы со свойствами. Свойства задаются в текстовом файле в кодировке CP1251.
    /// Более подробная инстуркция по формату внутри файла
    /// Формат файла:
    /// [include Another_PropVal_File] - дополнительные файлы (пока не используется)
    /// [#Комментарий]
    /// [Полный_тег_свойства = значение_свойства]
    /// Пример:
    /// #Это файл конфигурации данных внутри ADCR
    /// Exchange.PersonalAutoGrowth.Disabled=Отключен
    /// Exchange.MayBeHiddenMailbox.Enabled=Возможно
    /// Exchange.MayBeHiddenMailbox.Disabled=Не возможно
    /// 
    /// </summary>
    public class PropVal
    {
        #region служебные
        private sealed class PropertyRuleParser
        {
            /// <summary>
            /// Static and never reset: each parser created, in any PropVal, raises it by one, and
            /// ParseRule stamps its current value on every rule as the priority. Rules parsed while
            /// one $when block is open share a number, while each standalone rule line gets a fresh
            /// parser and a higher number. PrepareAction relies only on whether numbers are equal
            /// or larger.
            /// </summary>
            static public int instanceCount;

            public string rawLine = string.Empty;
            /// <summary>
            /// lowerLine is used to find positions and the key; rawLine is used to cut out the rule
            /// text so its case is kept.
            /// </summary>
            public string lowerLine = string.Empty;
            public string blockOperation = string.Empty;
            public string functionName = string.Empty;
            public List<RuleEntry> rules = new List<RuleEntry>();
            public string currentKey = string.Empty;
            public PropertyRuleParser()
            {
                instanceCount++;
            }
            /// <summary>
            /// Returns true only for a line containing "$when", after reading its var value into
            /// functionName; the caller then keeps this parser so the following rule lines collect
            /// into one block. Any other $ line traces a warning and returns false, which closes an
            /// open block and flushes it.
            /// </summary>
            public bool TryStartBlock()
            {
                bool bRet = false;
                string commandTWhen = "$when";
                if (this.lowerLine.IndexOf(commandTWhen) > -1)
                {
                    if (this.lowerLine.IndexOf(PropVal.cmdBlockAnd) > -1)
                    {
                        bRet = true;
                        functionName = Get_cmdCase();
                        blockOperation = PropVal.cmdBlockAnd;
                    }
                    else
                    {
                        Trace.TraceWarning("PropVal, error in line: " + rawLine);
                    }
                }
                else if (lowerLine.IndexOf(commandTWhen) > -1)
                {
                    bRet = false;
                }
                else
                {
                    Trace.TraceWarning("PropVal, error in line: " + rawLine);
                }
                return bRet;
            }
            /// <summary>
            /// Takes the trimmed text after the first "=" that follows "var" in the raw line. A
            /// quoted value is cut at the next quote and an unquoted one at the first "/": $when
            /// var=On/x gives "On", and $when var = "Off" gives "Off". With no "var", or no "="
            /// after it, the name is empty.
            /// </summary>
            string Get_cmdCase()
            {
                string csTeg = "var";
                int i = rawLine.IndexOf(csTeg);
                if (i > -1)
                {
                    int j = rawLine.IndexOf("=", i);
                    if (j > -1)
                    {
                        functionName = rawLine.Substring(j + 1).Trim();
                        if (functionName.StartsWith("\""))
                        {
                            functionName = functionName.Substring(1, functionName.IndexOf('"', 1) - 1);
                        }
                        else if (functionName.IndexOf("/") > -1)
                        {
                            functionName = functionName.Substring(0, functionName.IndexOf("/"));
                        }
                    }
                    else
                    {
                        functionName = string.Empty;
                    }
                }
                else
                {
                    functionName = string.Empty;
                }
                return functionName;
            }
            /// <summary>
            /// Stores a copy made with GetRange because the rule list is cleared right after. Rules
            /// for a key already present are appended to that key's list. Every rule gathered since
            /// the last flush goes under currentKey, which holds the key of the most recently
            /// parsed line, so a block is filed under its last rule's key. With no rules, nothing
            /// is stored and currentKey is kept.
            /// </summary>
            public void FlushRules(Hashtable ht)
            {
                if (this.rules.Count > 0)
                {
                    if (ht.ContainsKey(currentKey))
                    {
                        ((List<RuleEntry>)ht[currentKey]).AddRange(rules.GetRange(0, this.rules.Count));
                    }
                    else
                    {
                        ht[currentKey] = rules.GetRange(0, this.rules.Count);
                    }
                    currentKey = string.Empty;
                    rules.Clear();
                }
            }
            /// <summary>
            /// Splits the line at its second single quote. Without one, it splits at the first "="
            /// after the first quote, or after the start when there is no quote. The lowered text
            /// before that point is the key. Example: 'Exchange.X'$set_bits'4'=Text gives key
            /// 'exchange.x, operation set_bits, operand 4 and template Text.
            /// </summary>
            public void ParseRule()
            {
                string commandFormatRange;
                int iCountCharsInTeg = this.lowerLine.IndexOf("'", this.lowerLine.IndexOf("'") + 1);
                if (iCountCharsInTeg == -1)
                {
                    iCountCharsInTeg = this.lowerLine.IndexOf("=", this.lowerLine.IndexOf("'") + 1);
                }
                if (iCountCharsInTeg == -1)
                {
                    iCountCharsInTeg = this.lowerLine.IndexOf("!=", this.lowerLine.IndexOf("'") + 1);
                }
                if (iCountCharsInTeg > -1)
                {
                    currentKey = this.lowerLine.Substring(0, iCountCharsInTeg).Trim();

                    commandFormatRange = this.rawLine.Substring(iCountCharsInTeg + 1).Trim();// без кавычек "

                    string sLocOper = string.Empty;
                    string sLocCond = string.Empty;
                    int iIndxFoFormat = 0;
                    // Rule text starting with "=" is a func rule whose template is everything
                    // after it. Text starting with "$" names the operator, lowered, up to the next
                    // quote. Anything else is an equality test. For both non-func kinds, the
                    // operand ends one character before the next "=", which drops the closing
                    // quote in the example above.
                    if (commandFormatRange[0] == '=')
                    {
                        sLocOper = PropVal.opFunc;
                        iIndxFoFormat = 1;
                    }
                    else
                    {
                        if (commandFormatRange[0] == '$')
                        {
                            iIndxFoFormat = commandFormatRange.IndexOf("'") + 1;
                            sLocOper = commandFormatRange.Substring(1, iIndxFoFormat - 2).ToLower();

                        }
                        else
                        {
                            sLocOper = PropVal.opEqual;
                        }
                        sLocCond = commandFormatRange.Substring(iIndxFoFormat, commandFormatRange.IndexOf("=", iIndxFoFormat) - 1 - iIndxFoFormat).Trim();
                        iIndxFoFormat = commandFormatRange.IndexOf("=", iIndxFoFormat) + 1;
                    }

                    // Inside a $when block with a var value, the template stays empty and the var
                    // value, stored as blockValue, is the text shown instead.
                    string s_Action = string.Empty;
                    if (this.functionName.Length == 0)
                    {
                        s_Action = commandFormatRange.Substring(iIndxFoFormat).Trim(); ;
                    }
                    this.rules.Add(new RuleEntry(sLocOper, sLocCond, s_Action, instanceCount, this.blockOperation, this.functionName));
                    return;
                }
                Trace.TraceWarning("PropVal, error in line: " + rawLine);
            }
        }
        /// <summary>
        /// priority is the parser counter at parse time; blockOperation is "$when" for rules inside
        /// a block and empty otherwise.
        /// </summary>
        private sealed class RuleEntry
        {
            public int priority = 0;
            public string operation = string.Empty;
            public string operand = string.Empty;
            public string valueTemplate = string.Empty;
            public string blockOperation = string.Empty;
            public string blockValue = string.Empty;
            /// <summary>
            /// Used to copy each stored rule before it is checked.
            /// </summary>
            public RuleEntry(RuleEntry pcSource)
            {
                this.operation = pcSource.operation;
                this.operand = pcSource.operand;
                this.valueTemplate = pcSource.valueTemplate;
                this.priority = pcSource.priority;
                this.blockOperation = pcSource.blockOperation;
                this.blockValue = pcSource.blockValue;
            }
            public RuleEntry(string Oper, string Cond, string Action, int Index, string CmdBlock, string CmdBlockParam)
            {
                this.operation = Oper;
                this.operand = Cond;
                this.valueTemplate = Action;
                this.priority = Index;
                this.blockOperation = CmdBlock;
                this.blockValue = CmdBlockParam;
            }


        }
        #endregion
        public PropVal(string fpath)
        {
            // A missing file leaves the table empty and records no error.
            if (File.Exists(fpath))
            {
                PropertyRuleParser pbvReadProperty = null;
                string sLine;
                string sLineLower;
                bool bCommandAppend = false;

                StreamReader file = new StreamReader(fpath, Encoding.Default);
                try
                {
                    while ((sLine = file.ReadLine()) != null)
                    {
                        sLine = sLine.Trim();
                        sLineLower = sLine.ToLower();

                        // Lines are trimmed before this check, so blank lines and lines whose
                        // first non-space character is # are skipped.
                        if (!string.IsNullOrEmpty(sLineLower) && sLineLower[0] != '#')
                        {
                            // A new parser is made for each line, except while a $when block is
                            // open, when the same parser keeps collecting rules.
                            if (!bCommandAppend)
                            {
                                pbvReadProperty = new PropertyRuleParser();
                            }
                            pbvReadProperty.rawLine = sLine;
                            pbvReadProperty.lowerLine = sLineLower;
                            if (sLineLower[0] == '$')
                            {
                                bCommandAppend = pbvReadProperty.TryStartBlock();
                            }
                            else
                            {
                                pbvReadProperty.ParseRule();
                            }

                            // Outside a block, rules are flushed to the table after every line, so
                            // a standalone rule is filed at once.
                            if (!bCommandAppend)
                            {
                                pbvReadProperty.FlushRules(hashSections);
                            }
                        }
                    }
                    // errPropVal becomes null after a complete read and keeps its error message
                    // after a failed one.
                    this.errPropVal = null;
                }
                catch (Exception exc)
                {
                    // Any exception drops every rule read so far, so the table ends up empty even
                    // if only one line failed.
                    hashSections = new Hashtable();
                    string cs_Mesage = ADCR_RESOURCES.STR_ERR_PROPVAL_FILE+": File - " + fpath ;
                    errPropVal.Add(cs_Mesage+Environment.NewLine+  exc.Message);
                    Trace.TraceError(cs_Mesage +Environment.NewLine+ exc.ToString());
                }
                file.Close();

            }
        }
        public static string cmdBlockAnd = "$when";
        public static string funcOSShedule = "$OSShedule(";
        public static string opFunc = "func";
        public static string opAlways = "always";
        public static string opEqual = "condition";
        public static string opNotEqual = "isnotequal";
        public static string opSETbits = "set_bits";
        public static string opNotSETbits = "not_set_bits";
        /// <summary>
        /// Maps lowered key text to a List&lt;RuleEntry&gt; in parse order.
        /// </summary>
        Hashtable hashSections = new Hashtable();
        public List<string>     errPropVal = new List<string>();

        public string GetDisplayPropertyValue(string propKey, string propValue)
        {
            string sValue = string.Empty;
            List <RuleEntry> PropKeyConditions;
            int i;

            // The part after the first dot is what $param stands for: "Exchange.Quota" gives
            // "Quota". A key with no dot, or ending in its only dot, is used whole.
            string sClearPropKey = propKey;
            int indx = propKey.IndexOf('.');
            if (indx > -1)
            {
                if (propKey.Length > indx + 1)
                {
                    sClearPropKey = propKey.Substring(indx + 1);
                }
            }

            PropKeyConditions = null;
            string s_PropertyKeyInValue = null;
            string sSourcePropKey = propKey;
            // найдем в хеше соответствующий ключ
            try
            {
                // Every stored key is tested as a wildcard pattern against the property key. When
                // several match, the last one met while enumerating the Hashtable wins, and that
                // order is not defined.
                foreach (DictionaryEntry de in hashSections)
                {
                    if (AD_Utils.IsInWildcards(sSourcePropKey, de.Key.ToString()))
                    {
                        s_PropertyKeyInValue = de.Value.ToString();
                        propKey = de.Key.ToString();
                    }
                }
                // With no matching key, or with matching rules that produce no text, the raw value
                // is returned unchanged.
                if (s_PropertyKeyInValue != null)
                {
                    PropKeyConditions = (List<RuleEntry>)hashSections[propKey];
                    for (i = 0; i < PropKeyConditions.Count; i++)
                    {
                        var thePropCondition = new RuleEntry(PropKeyConditions[i]);
                        // i is passed by reference so PrepareAction can move it past the rest of a
                        // failed block.
                        PrepareAction(thePropCondition, propValue, sClearPropKey, ref sValue, ref i, PropKeyConditions);
                    }
                    if (sValue.Length == 0)
                    {
                        sValue = propValue;
                    }
                }
                else
                {
                    sValue = propValue;
                }
            }
            catch (Exception exc)
            {
                // On an exception, such as a non-numeric operand in a bit test, the result is
                // key=value, using the matched stored key if one was already found.
                sValue = propKey + "=" + propValue;
                Trace.TraceError("PropVal, runtime exception: " + Environment.NewLine + exc.ToString());
            }

            return sValue;
        }
        /// <summary>
        /// Rules of a $when block act as an AND. A failing rule moves k to the block's last rule,
        /// so the loop resumes after the block. A passing rule adds the block value only when it is
        /// the last rule of its block. Example: block rules A and B have priority 5 and the next
        /// rule has priority 6. If A passes it adds nothing, and if B then passes it adds the block
        /// value; if A fails, B is skipped. A rule outside a block adds its own template whenever
        /// it passes, and texts are joined with ", ".
        /// </summary>
        private void PrepareAction(RuleEntry PropCondition,
            string PropValue, string sValueName,
            ref string sOutput, ref int k, List <RuleEntry> PropConditions
            
            )
        {
            string sTempString = string.Empty;
            bool pointCondition = IsPointConditions(PropCondition.operation, PropCondition.operand, PropValue);
            if (PropCondition.blockOperation == cmdBlockAnd)
            {
                if (!pointCondition)
                {
                    while (k < PropConditions.Count - 1)
                    {
                        if(PropConditions[k + 1].priority != PropCondition.priority)
                        {
                            break;
                        }
                        k++;
                    }
                }
            }
            if ((PropCondition.blockOperation == cmdBlockAnd) && pointCondition)
            {

                if ((k == PropConditions.Count - 1) || (PropConditions[k + 1].priority > PropCondition.priority)
                  )
                {
                    sTempString = PrepareString(PropCondition.blockValue, PropCondition.operation, PropValue, sValueName);
                    if (sTempString.Length > 0)
                    {
                        if (sOutput.Length > 0)
                        {
                            sOutput = sOutput + ", ";
                        }
                        sOutput = sOutput + sTempString;
                    }
                }
            }
            if ((PropCondition.blockOperation != cmdBlockAnd) && pointCondition)
            {
                sTempString = PrepareString(PropCondition.valueTemplate, PropCondition.operation, PropValue, sValueName);
                if (sTempString.Length > 0)
                {
                    if (sOutput.Length > 0)
                    {
                        sOutput = sOutput + ", ";
                    }
                    sOutput = sOutput + sTempString;
                }
            }
        }
        /// <summary>
        /// Substitutes only when the template contains a $: "$srVal" becomes the property value and
        /// "$param" the key part after the first dot, both matched case-sensitively. Example:
        /// "$param is $srVal" with key Exchange.Quota and value 5 gives "Quota is 5".
        /// </summary>
        private string PrepareString(string sSourseString, string sProperpyCond, string sPropertyValue, string sValueName)
        {
            if (sSourseString.IndexOf('$') != -1)
            {
                if (sSourseString.ToLower().IndexOf(funcOSShedule.ToLower()) > -1)
                {
                    sSourseString = sSourseString.Replace(funcOSShedule, GetOSShedule(sPropertyValue));
                }
                if (sSourseString.IndexOf("$srVal") > -1)
                {
                    sSourseString = sSourseString.Replace("$srVal", sPropertyValue);
                }
                if (sSourseString.IndexOf("$param") > -1)
                {
                    sSourseString = sSourseString.Replace("$param", sValueName);
                }
            }
            return sSourseString;
        }
        private string GetOSShedule(string bitsHex)
        {
            return bitsHex;
        }

        /// <summary>
        /// func and always rules always pass. Equality tests ignore case by lowering both sides. An
        /// unknown operator is traced and counted as passing.
        /// </summary>
        private bool IsPointConditions(string cond, string condParam, string PropertyValue)
        {
            bool isPoint = false;

            if (cond == opFunc)
            {
                isPoint = true;
            }
            else if (cond == opAlways)
            {
                isPoint = true;
            }
            else if (cond == opEqual)
            {
                isPoint = PropertyValue.ToLower() == condParam.ToLower();
            }
            else if (cond == opNotEqual)
            {
                isPoint = PropertyValue.ToLower() != condParam.ToLower();
            }
            else if (cond == opSETbits)
            {
                isPoint = IsSetBits(condParam, PropertyValue);
            }
            else if (cond == opNotSETbits)
            {
                isPoint = !IsSetBits(condParam, PropertyValue);
            }
            else
            {
                Trace.TraceWarning("PropVal, unknown operator: " + cond);
                isPoint = true;
            }
            return isPoint;
        }

        /// <summary>
        /// Both strings are parsed as decimal 64-bit integers, and the test passes when every bit
        /// of the condition is set in the value. Example: condition 6 with value 14 passes (6 &amp;
        /// 14 = 6), but with value 12 it fails (6 &amp; 12 = 4). Non-numeric text throws, which
        /// GetDisplayPropertyValue turns into key=value.
        /// </summary>
        private bool IsSetBits(string conditionBits, string propertyBits)
        {
            bool bRet;
            long iConditBits = System.Convert.ToInt64(conditionBits);
            long iProprBits = System.Convert.ToInt64(propertyBits);
            bRet = (iConditBits & iProprBits) == iConditBits;
            return bRet;
        }
    }
}
