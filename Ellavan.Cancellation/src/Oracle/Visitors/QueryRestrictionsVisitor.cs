/*
 * Builds a SQL WHERE-clause fragment from audit knowledge objects by double dispatch. Each Visit
 * overload appends one parenthesised condition to a shared StringBuilder. The condition tests
 * operation codes, and some overloads also test statement id, return code, user id, action, owner
 * or object name. Conditions from successive visits are joined with OR, so a row matches if it
 * satisfies any visited object's condition. The _isFirstOp flag decides whether a separator is
 * needed and later reports whether anything was produced. Callers visit first, then read
 * HasRestrictions and GetResultRestrictions; nothing clears the builder, so a second pass appends
 * to the first.
 */
using Ellavan.Cancellation.Oracle.Knowledge;
using System;
using System.Text;

namespace Ellavan.Cancellation.Oracle.Visitors
{
    internal class QueryRestrictionsVisitor : IOracleKnowledgeVisitor
    {
        /// <summary>
        /// Accumulates the OR-joined conditions across every Visit call on this instance.
        /// </summary>
        private readonly StringBuilder _result;
        /// <summary>
        /// Stays true until some Visit appends a condition. It gates the " OR " prefix and also
        /// serves as the "anything produced" flag read by HasRestrictions.
        /// </summary>
        private bool _isFirstOp = true;

        internal QueryRestrictionsVisitor()
        {
            _result = new StringBuilder();
        }

        /// <summary>
        /// Most overloads follow this pattern: prefix " OR " unless this is the first clause,
        /// append a fixed condition, then clear the flag. For example, visiting this and then
        /// DirectoriesAuditObject yields "({OPNAME} IN (2, 1, 3) AND {STATEMENT_ID} = 10) OR
        /// ({OPNAME} IN (157, 158))", with column names taken from MainColumns.
        /// </summary>
        public void Visit(DatapumpAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (2" + ", 1, 3)" + $" AND {MainColumns.STATEMENT_ID} = 10)");
            _isFirstOp = false;
        }

        public void Visit(DirectoriesAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (157" + ", 158))");
            _isFirstOp = false;
        }

        public void Visit(DirectPathApiAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (1" + $", 2) AND {MainColumns.STATEMENT_ID} = 11)");
            _isFirstOp = false;
        }

        public void Visit(ExecutableObjectsAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (24" + ", 25, 68, 91" + ", 92, 93, 94" + ", 95, 96, 97" +
                ", 98, 99, 160" + ", 161, 162))");
            _isFirstOp = false;
        }

        public void Visit(FlashbackArchiveAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (218" + ", 219, 220))");
            _isFirstOp = false;
        }

        public void Visit(LogoffsAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }

            _result.Append($"({MainColumns.OPNAME} IN (101, 102))");
            _isFirstOp = false;
        }

        public void Visit(LogonsAuditObject auditObject)
        {
            // The separator is written only when a clause will follow. With both flags false the
            // method appends nothing and leaves _isFirstOp unchanged, so the next clause still
            // starts without OR.
            if (!_isFirstOp && (auditObject.FailedLogons || auditObject.SuccessfulLogons))
            {
                _result.Append(" OR ");
            }

            // When both flags are set, no user-id test is needed, so one opcode-only clause covers
            // both cases. The early return keeps the single-flag branches below from appending a
            // second clause with no separator between them.
            if (auditObject.FailedLogons && auditObject.SuccessfulLogons)
            {
                _result.Append($"({MainColumns.OPNAME} = 100)");
                _isFirstOp = false;
                return;
            }
            
            // Failed and successful logons are told apart by whether USERID equals
            // RawDataNodeBuild.EMPTY_STRING_VALUE. At most one of these two branches runs, because
            // the both-true case has already returned.
            if (auditObject.FailedLogons)
            {
                _result.Append($"({MainColumns.OPNAME} = 100 AND {MainColumns.USERID} = '{RawDataNodeBuild.EMPTY_STRING_VALUE}')");
                _isFirstOp = false;
            }
            if (auditObject.SuccessfulLogons)
            {
                _result.Append($"({MainColumns.OPNAME} = 100 AND {MainColumns.USERID} != '{RawDataNodeBuild.EMPTY_STRING_VALUE}')");
                _isFirstOp = false;
            }
        }

        public void Visit(MaterializedViewAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (74" + ", 76))");
            _isFirstOp = false;
        }

        public void Visit(PrivilegesAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (18" + ", 17, 109, 108" + ", 115, 114))");
            _isFirstOp = false;
        }

        public void Visit(ProfilesAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (65" + ", 67, 66))");
            _isFirstOp = false;
        }

        public void Visit(PluggableDatabaseAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (227" + ", 226, 228))");
            _isFirstOp = false;
        }

        public void Visit(RMANAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} = 47" + $" AND {MainColumns.STATEMENT_ID} = 9)");
            _isFirstOp = false;
        }

        public void Visit(RolesAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (52" + ", 79, 54, 55))");
            _isFirstOp = false;
        }

        public void Visit(SensitiveAuditObject auditObject)
        {
            // This check mirrors whether GetSelectPart or GetUpdatePart will return non-empty
            // text, so OR is added exactly when a clause follows. If all four flags are false,
            // nothing is appended.
            if (!_isFirstOp && (auditObject.SensitiveData.Reads || auditObject.SensitiveData.FailedReads ||
                auditObject.SensitiveData.Modifies || auditObject.SensitiveData.FailedModifies))
            {
                _result.Append(" OR ");
            }
            // Schema and name are spliced into quoted SQL literals, so EscapeLiteral doubles any
            // single quote to keep the value inside its literal.
            var fullName = $"{MainColumns.OWNER} = '" + EscapeLiteral(auditObject.SensitiveData.Schema) + $"' AND {MainColumns.OBJ_NAME} = '" + EscapeLiteral(auditObject.SensitiveData.Name) + "'";
            var selectPart = GetSelectPart(auditObject.SensitiveData.Reads, auditObject.SensitiveData.FailedReads);
            var updatePart = GetUpdatePart(auditObject.SensitiveData.Modifies, auditObject.SensitiveData.FailedModifies);
            // When both parts are present, the read and modify conditions are ORed inside
            // parentheses before the owner/name test is ANDed. The object filter therefore binds
            // to both parts rather than only the second.
            if (selectPart.Length > 0 && updatePart.Length > 0)
            {
                _result.Append("((" + selectPart + " OR " + updatePart + ") AND (" + fullName + "))");
                _isFirstOp = false;
                return;
            }
            // Only one of these branches can run here, because the both-parts case has already
            // returned.
            if (selectPart.Length > 0)
            {
                _result.Append($"({selectPart} AND ({fullName}))");
                _isFirstOp = false;
            }
            if (updatePart.Length > 0)
            {
                _result.Append($"({updatePart} AND ({fullName}))");
                _isFirstOp = false;
            }
        }

        public void Visit(SystemAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (30, 31" + ", 49, 229" +
                ", 231, 139, 138" + ", 35, 104, 105" + ", 230, 106" +
                ", 107, 28))");
            _isFirstOp = false;
        }

        public void Visit(TablesAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (1" + ", 15, 12, 85" + ", 200))");
            _isFirstOp = false;
        }

        public void Visit(TriggersAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (59" + ", 60, 61" + ", 118, 119" +
                ", 120, 121))");
            _isFirstOp = false;
        }

        public void Visit(UsersAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (51" + ", 43, 53))");
            _isFirstOp = false;
        }

        public void Visit(ViewsAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            _result.Append($"({MainColumns.OPNAME} IN (21" + ", 22))");
            _isFirstOp = false;
        }

        /// <summary>
        /// Appends nothing and leaves _isFirstOp unchanged, so visiting only mandatory objects
        /// leaves HasRestrictions false.
        /// </summary>
        public void Visit(MandatoryAuditObject auditObject)
        {
            // cannot turn off
        }

        public void Visit(SysdbaAuditObject auditObject)
        {
            if (!_isFirstOp)
            {
                _result.Append(" OR ");
            }
            // Unlike the other clauses, this one also matches ACTION against
            // AuditOpCodeMapper.AUDIT_OPTION_SYSDBA as a quoted literal.
            _result.Append($"({MainColumns.OPNAME} = 0" +
                $" AND {MainColumns.STATEMENT_ID} = 1380 AND {MainColumns.ACTION} = '{AuditOpCodeMapper.AUDIT_OPTION_SYSDBA}')");
            _isFirstOp = false;
        }

        /// <summary>
        /// Returns true once any Visit has appended a condition. Before that, GetResultRestrictions
        /// returns an empty string.
        /// </summary>
        internal bool HasRestrictions()
        {
            return !_isFirstOp;
        }

        internal string GetResultRestrictions()
        {
            return _result.ToString();
        }

        /// <summary>
        /// Reads are matched on opcode 3 alone; the success/failure split is left to
        /// GetStatementWithOptionalErrorCode.
        /// </summary>
        private static string GetSelectPart(bool isReads, bool isFailedReads)
        {
            string baseStatement = $"({MainColumns.OPNAME} = 3)";
            var isRead = isReads;
            var isFailed = isFailedReads;
            return GetStatementWithOptionalErrorCode(baseStatement, isRead, isFailed);
        }

        /// <summary>
        /// Modifies cover five opcodes in one IN list. The modify flags are passed through the
        /// helper's read-named parameters.
        /// </summary>
        private static string GetUpdatePart(bool isModifies, bool isFailedModifies)
        {
            string baseStatement = $"({MainColumns.OPNAME} IN (2, 6" +
                ", 7, 189, 205))";
            var isRead = isModifies;
            var isFailed = isFailedModifies;
            return GetStatementWithOptionalErrorCode(baseStatement, isRead, isFailed);
        }

        /// <summary>
        /// Turns the two flags into a return-code filter. Both true gives the bare statement, only
        /// the first adds RETURNCODE = EMPTY_DEC_VALUE, and only the second adds RETURNCODE !=
        /// EMPTY_DEC_VALUE. Neither gives an empty string, which callers detect via Length to skip
        /// the part.
        /// </summary>
        private static string GetStatementWithOptionalErrorCode(string baseStatement, bool isReads, bool isFailedReads)
        {
            if (isReads && isFailedReads)
            {
                return baseStatement;
            }
            if (isReads)
            {
                return $"({baseStatement} AND {MainColumns.RETURNCODE} = {RawDataNodeBuild.EMPTY_DEC_VALUE})";
            }
            if (isFailedReads)
            {
                return $"({baseStatement} AND {MainColumns.RETURNCODE} != {RawDataNodeBuild.EMPTY_DEC_VALUE})";
            }
            return string.Empty;
        }

        /// <summary>
        /// A null value gives null, which the caller's string concatenation turns into empty text
        /// between the quotes.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
