/*
 * Maps audit rows for procedures, functions, packages, package bodies and Java objects to an
 * action type and an object type. GetActionType groups the fifteen action codes by verb (create,
 * alter, drop), and GetObjectType groups the same codes by object kind, so each code appears once
 * in each switch. A non-zero ReturnCode gives the failed variant of the verb. Codes outside the
 * fifteen give Undefined from both methods.
 */
using Ellavan.Cancellation.ActivityRecords;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class ExecutableObjects : ActivityRecordsBuilder
    {
        internal ExecutableObjects(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        /// <summary>
        /// Codes come in create/alter/drop triples per object kind. The procedure drop code (68) is
        /// not next to its create and alter codes, unlike the function, package, package body and
        /// Java triples.
        /// </summary>
        internal const int CreateProcedureValueNum = 24;

        internal const int AlterProcedureValueNum = 25;

        internal const int DropProcedureValueNum = 68;

        internal const int CreateFunctionValueNum = 91;

        internal const int AlterFunctionValueNum = 92;

        internal const int DropFunctionValueNum = 93;

        internal const int CreatePackageValueNum = 94;

        internal const int AlterPackageValueNum = 95;

        internal const int DropPackageValueNum = 96;

        internal const int CreatePackageBodyValueNum = 97;

        internal const int AlterPackageBodyValueNum = 98;

        internal const int DropPackageBodyValueNum = 99;

        internal const int CreateJavaValueNum = 160;

        internal const int AlterJavaValueNum = 161;

        internal const int DropJavaValueNum = 162;

        /// <summary>
        /// The verb is chosen first, then ReturnCode decides success. For example,
        /// AlterPackageBodyValueNum (98) with ReturnCode 0 gives Modified, and with any non-zero
        /// code gives FailedModify. A code added here also needs a case in GetObjectType, or its
        /// object type stays Undefined.
        /// </summary>
        internal override ActionType GetActionType()
        {
            switch (Row.Action)
            {
                case CreateProcedureValueNum:
                case CreateFunctionValueNum:
                case CreatePackageValueNum:
                case CreatePackageBodyValueNum:
                case CreateJavaValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedAdd;
                    }
                    return ActionType.Added;

                case AlterProcedureValueNum:
                case AlterFunctionValueNum:
                case AlterPackageValueNum:
                case AlterPackageBodyValueNum:
                case AlterJavaValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedModify;
                    }
                    return ActionType.Modified;

                case DropProcedureValueNum:
                case DropFunctionValueNum:
                case DropPackageValueNum:
                case DropPackageBodyValueNum:
                case DropJavaValueNum:
                    if (Row.ReturnCode != 0)
                    {
                        return ActionType.FailedRemove;
                    }
                    return ActionType.Removed;

                default:
                    return ActionType.Undefined;
            }
        }

        /// <summary>
        /// ReturnCode is not read here, so a failed function drop (93) still reports Function.
        /// </summary>
        internal override ObjectType GetObjectType()
        {
            switch (Row.Action)
            {
                case CreateProcedureValueNum:
                case AlterProcedureValueNum:
                case DropProcedureValueNum:
                    return ObjectType.Procedure;

                case CreateFunctionValueNum:
                case AlterFunctionValueNum:
                case DropFunctionValueNum:
                    return ObjectType.Function;

                case CreatePackageValueNum:
                case AlterPackageValueNum:
                case DropPackageValueNum:
                    return ObjectType.Package;

                case CreatePackageBodyValueNum:
                case AlterPackageBodyValueNum:
                case DropPackageBodyValueNum:
                    return ObjectType.PackageBody;

                case CreateJavaValueNum:
                case AlterJavaValueNum:
                case DropJavaValueNum:
                    return ObjectType.Java;

                default:
                    return ObjectType.Undefined;
            }
        }
    }
}
