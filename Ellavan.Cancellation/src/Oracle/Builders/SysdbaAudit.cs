/*
 * Classifies a privileged-session audit row by parsing its SQL text instead of a numeric action
 * code. Setting Row turns line breaks into spaces, upper-cases the text and splits it into words.
 * It then computes and caches the action type, the object type and the skip flag, which the
 * overrides only return. The action comes from the first word and the return code. The object type
 * comes from the word after the verb, and some keywords also need the word that follows. The
 * getters return field defaults until Row has been assigned.
 */
using System;
using System.Collections.Generic;
using q = global::ペルソナキトリマ.ムラコーヤキトリイチ;
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Wrappers;
using r = System.StringComparison;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class SysdbaAudit : ActivityRecordsBuilder
    {
        internal SysdbaAudit(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal const int AnyActionValueNum = 0;
        /// <summary>
        /// These three fields hold results for the current row only and are recomputed on every Row
        /// assignment.
        /// </summary>
        private ActionType actionType;
        private ObjectType objectType;
        private bool mustBeSkipped;
        private IAuditTableRowWrapper row;

        internal override IAuditTableRowWrapper Row
        {
            get { return row; }
            set
            {
                row = value;
                string[] tokens = Row.SqlText.Replace('\r', ' ').Replace('\n', ' ').ToUpperInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Order matters: GetObjectType(tokens) switches on the actionType field, so
                // actionType must be assigned before it.
                actionType = GetActionType(tokens, row.ReturnCode);
                objectType = GetObjectType(tokens);
                // A row is skipped when it has no words, or when either the action or the object
                // type is unresolved, unless its first word is one of three kept keywords. The
                // length test comes first, so tokens[0] is never read on an empty array. Each of
                // the three kept keywords is given an action type by GetActionType, so the
                // exemption takes effect when no object type is found.
                mustBeSkipped = ((tokens.Length < 1)
                || (((actionType == ActionType.Undefined) || (objectType == ObjectType.NotAvailable))
                && !tokens[0].ToUpperInvariant().In(q.dd(1696338446), q.dd(1696338458), q.dd(1696338537))));
            }
        }

        /// <summary>
        /// Chooses where the object keyword sits. For add actions it is normally word 1. When words
        /// 1 and 2 match two given keywords, ignoring case, it is word 3: in a four-word statement
        /// of that form, the fourth word decides. Logon actions map to Logon without further
        /// parsing, and every other action type, including Undefined, maps to NotAvailable.
        /// </summary>
        private ObjectType GetObjectType(IList<string> tokens)
        {
            switch (actionType)
            {
                case ActionType.Added:
                case ActionType.FailedAdd:
                    return ((tokens.Count > 2) && tokens[1].Equals(q.dd(1696338548), r.OrdinalIgnoreCase) && tokens[2].Equals(q.dd(1696338559), r.OrdinalIgnoreCase))
                               ? GetObjectType(tokens, 3)
                               : GetObjectType(tokens, 1);

                case ActionType.Removed:
                case ActionType.FailedRemove:
                case ActionType.Modified:
                case ActionType.FailedModify:
                case ActionType.Moved:
                case ActionType.FailedMove:
                case ActionType.Renamed:
                case ActionType.FailedRename:
                case ActionType.Read:
                case ActionType.FailedRead:
                    return GetObjectType(tokens, 1);
                case ActionType.SuccessfulLogon:
                case ActionType.FailedLogon:
                case ActionType.Logoff:
                    return ObjectType.Logon;
                default:
                    return ObjectType.NotAvailable;
            }
        }

        /// <summary>
        /// Maps the keyword at the index to a type by exact string comparison, since the tokens are
        /// already upper-cased. When the index is past the end or nothing matches, the first word
        /// decides instead. tokens[0] is read unconditionally, which holds here because only a
        /// non-empty list yields an action other than Undefined.
        /// </summary>
        private static ObjectType GetObjectType(IList<string> tokens, int objectNamePositionIndex)
        {
            if (tokens.Count > objectNamePositionIndex)
            {
                string objectType = tokens[objectNamePositionIndex];

                if (objectType == q.dd(1696338509))
                {
                    return ObjectType.Table;
                }
                if (objectType == q.dd(1696338521))
                {
                    return ObjectType.User;
                }
                if (objectType == q.dd(1696338594))
                {
                    return ObjectType.View;
                }
                if (objectType == q.dd(1696338607))
                {
                    // A specific keyword two words on means no object type. Otherwise the next
                    // word must equal the same keyword that on its own means a view, or the result
                    // is NotAvailable.
                    if ((tokens.Count > (objectNamePositionIndex + 2)) && tokens[objectNamePositionIndex + 2].Equals(q.dd(1696341353)))
                    {
                        return ObjectType.NotAvailable;
                    }
                    return GetObjectType(tokens, (objectNamePositionIndex + 1), q.dd(1696338594), ObjectType.MaterializedView, ObjectType.NotAvailable);
                }
                if (objectType == q.dd(1696338560))
                {
                    return ObjectType.Directory;
                }
                if (objectType == q.dd(1696338576))
                {
                    // This keyword counts as a database only when the next word is one specific
                    // keyword.
                    return GetObjectType(tokens, (objectNamePositionIndex + 1), q.dd(1696338656), ObjectType.Database, ObjectType.NotAvailable);
                }
                // Either of two keywords means a database change unless the next word is one
                // specific keyword, which gives NotAvailable.
                if ((objectType == q.dd(1696338656)) || (objectType == q.dd(1696338673)))
                {
                    // A statement ending on this keyword has no next word, so it counts as a
                    // database change.
                    if ((tokens.Count <= (objectNamePositionIndex + 1)) || !tokens[objectNamePositionIndex + 1].Equals(q.dd(1696341363)))
                    {
                        return ObjectType.Database;
                    }
                    return ObjectType.NotAvailable;
                }
                if (objectType == q.dd(1696338684))
                {
                    return ObjectType.Profile;
                }
                if (objectType == q.dd(1696338634))
                {
                    return ObjectType.Role;
                }
                if (objectType == q.dd(1696338647))
                {
                    return ObjectType.Trigger;
                }
                if (objectType == q.dd(1696341285))
                {
                    return ObjectType.Procedure;
                }
                if (objectType == q.dd(1696341301))
                {
                    return ObjectType.Function;
                }
                if (objectType == q.dd(1696338866))
                {
                    return GetObjectType(tokens, (objectNamePositionIndex + 1), q.dd(1696341372), ObjectType.FlashbackArchive, ObjectType.NotAvailable);
                }
                if (objectType == q.dd(1696341250))
                {
                    // Unlike the other two-word cases, the fallback here is a real type: without
                    // the extra word the object is a package, with it a package body.
                    return GetObjectType(tokens, (objectNamePositionIndex + 1), q.dd(1696341322), ObjectType.PackageBody, ObjectType.Package);
                }
                if (objectType == q.dd(1696341264))
                {
                    return ObjectType.Java;
                }
                if (objectType == q.dd(1696341277))
                {
                    return GetObjectType(tokens, (objectNamePositionIndex + 1), q.dd(1696341335), ObjectType.AuditPolicy, ObjectType.NotAvailable);
                }
            }
            // The fallback uses the statement's verb: four leading words mark data access and two
            // others mark a database operation.
            if (tokens[0].In(q.dd(1696341410), q.dd(1696341425), q.dd(1696341436), q.dd(1696338921)))
            {
                return ObjectType.Data;
            }
            if (tokens[0].In(q.dd(1696339558), q.dd(1696339572)))
            {
                return ObjectType.Database;
            }
            return ObjectType.NotAvailable;
        }

        /// <summary>
        /// Returns the success type only when the word exists and equals the expected keyword,
        /// ignoring case. A statement too short to reach the index yields the fail type.
        /// </summary>
        private static ObjectType GetObjectType(IList<string> tokens, int objectNamePositionIndex, string objectName, ObjectType objectTypeSuccess, ObjectType objectTypeFail)
        {
            return (((tokens.Count > objectNamePositionIndex)
                     && tokens[objectNamePositionIndex].Equals(objectName, r.OrdinalIgnoreCase))
                        ? objectTypeSuccess
                        : objectTypeFail);
        }

        /// <summary>
        /// Classifies by the first word. Each verb group splits into success or failure by whether
        /// the return code is zero: an add verb with code 0 gives Added, and any other code gives
        /// FailedAdd. An empty list or an unknown verb gives Undefined.
        /// </summary>
        private static ActionType GetActionType(IList<string> tokens, int returnCode)
        {
            if (tokens.Count > 0)
            {
                string action = tokens[0];

                if (action == q.dd(1696341387)) { return (returnCode == 0) ? ActionType.Added : ActionType.FailedAdd; }

                // Thirteen verbs all count as modifications.
                if (action.In(q.dd(1696341398), q.dd(1696341425), q.dd(1696341436), q.dd(1696338921),
                              q.dd(1696338446), q.dd(1696338458), q.dd(1696341277), q.dd(1696341474),
                              q.dd(1696341488), q.dd(1696338866), q.dd(1696341441), q.dd(1696339558),
                              q.dd(1696339572)))
                {
                    return (returnCode == 0) ? ActionType.Modified : ActionType.FailedModify;
                }

                if (action == q.dd(1696341453)) { return (returnCode == 0) ? ActionType.Removed : ActionType.FailedRemove; }

                if (action == q.dd(1696341410)) { return (returnCode == 0) ? ActionType.Read : ActionType.FailedRead; }

                if (action == q.dd(1696338537)) { return (returnCode == 0) ? ActionType.Renamed : ActionType.FailedRename; }

                if (action == q.dd(1696339480)) { return (returnCode == 0) ? ActionType.SuccessfulLogon : ActionType.FailedLogon; }
            }
            return ActionType.Undefined;
        }

        internal override bool IsMustBeSkipped()
        {
            return mustBeSkipped;
        }

        internal override ActionType GetActionType()
        {
            return actionType;
        }

        internal override ObjectType GetObjectType()
        {
            return objectType;
        }

        internal override string GetObjectPath()
        {
            // Logon rows carry no object, so the instance name serves as their path. Every other
            // type uses the base path.
            return (((objectType == ObjectType.Logon)
                        ? Instance
                        : base.GetObjectPath()));
        }
    }
}
