/*
 * Maps Graph object interfaces to concrete Microsoft Graph model classes and derives a field list
 * from those classes' DataMember names. GetType resolves an interface through the table and
 * otherwise returns the type unchanged, so GetGraphObjectFields accepts both interfaces and
 * concrete classes. IsMsGraphType tests membership in the set of concrete classes only, and the
 * Azure AD API version gets no field list at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.MicrosoftGraph.Models;

namespace Ellavan.Common.MicrosoftGraph
{
    public static class GraphObjectTypesHelper
    {
        /// <summary>
        /// Holds 13 interface-to-class pairs, and a new model class must be added here for the
        /// other methods to recognize it.
        /// </summary>
        private static readonly Dictionary<Type, Type> InterfaceToType = new Dictionary<Type, Type>
        {
            { typeof(IGraphGroup), typeof(MsGraphGroup) },
            { typeof(IGraphGroupExpandedMembers), typeof(MsGraphGroupExpandedMembers) },
            { typeof(IGraphUser), typeof(MsGraphUser) },
            { typeof(IGraphUserExpandedManager), typeof(MsGraphUserExpandedManager) },
            { typeof(IGraphContact), typeof(MsGraphContact) },
            { typeof(IOrganization), typeof(MsGraphOrganization) },
            { typeof(IGraphDevice), typeof(MsGraphDevice) },
            { typeof(IGraphDirectoryRole), typeof(MsGraphDirectoryRole) },
            { typeof(IGraphDirectoryRoleTemplate), typeof(MsGraphDirectoryRoleTemplate) },
            { typeof(IGraphDirectoryRoleExpandedMembers), typeof(MsGraphDirectoryRoleExpandedMembers) },
            { typeof(ISubscribedSku), typeof(MsGraphSubscribedSku) },
            { typeof(IGraphApplication), typeof(MsGraphDataModel.MsGraphApplication) },
            { typeof(IServicePrincipal), typeof(MsGraphDataModel.MsGraphServicePrincipal) },
        };


        /// <summary>
        /// Built from the table's values, so it contains the concrete classes but none of the
        /// interfaces.
        /// </summary>
        private static readonly HashSet<Type> Types = new HashSet<Type>(InterfaceToType.Values);

        public static string[] GetGraphObjectFields(Type type, GraphApiVersion apiVersion)
        {
            // The Azure AD API gets an empty array instead of a field list.
            if (GraphApiVersionHelper.IsAzureAdApi(apiVersion))
            {
                return new string[0];
            }

            // Keeps only public properties marked with DataMember, on the mapped class when the
            // type is an interface.
            var property = GetType(type).GetProperties().Where(a => a.IsDefined(typeof(DataMemberAttribute), false));

            // Each marked property contributes its DataMember Name; for example, a property marked
            // [DataMember(Name = "displayName")] yields "displayName".
            return property.SelectMany(a => a.GetCustomAttributes(typeof(DataMemberAttribute), true)).Select(a=>(DataMemberAttribute)a).Select(a => a.Name).ToArray();
        }

        internal static Type GetType(Type type)
        {
            return InterfaceToType.TryGetValue(type, out var resultType) ? resultType : type;
        }

        internal static bool IsMsGraphType(Type type)
        {
            // Returns false for an interface even when it is mapped, so
            // IsMsGraphType(typeof(IGraphUser)) is false while IsMsGraphType(typeof(MsGraphUser))
            // is true.
            return Types.Contains(type);
        }
    }
}
