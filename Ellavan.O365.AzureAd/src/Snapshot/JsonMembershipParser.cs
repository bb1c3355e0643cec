/*
 * Turns one JSON member entry into a GroupMember holding its object id and object type.
 */
using System;
using System.Diagnostics;

using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.O365.AzureAd.Snapshot
{
   public class JsonMembershipParser
   {
      private static readonly string odataType = JsonPropertyName.ODataType;

      public static GroupMember Create(JsonNode response)
      {
         GroupMember groupMember = new GroupMember();

         string id;
         // A missing id, or one that is not a valid Guid, makes Create return null, so callers
         // must skip null results.
         if (!response.TryGetValue(JsonPropertyName.Id, out id))
         {
            return null;
         }

         if (!Guid.TryParse(id, out var memberId))
         {
            return null;
         }

         groupMember.ObjectId = memberId;

         string odataTypeValue;
         // A missing or unrecognised OData type does not reject the entry; the member is kept as
         // ObjectType.Unknown and an information trace records which case occurred.
         if (response.TryGetValue(odataType, out odataTypeValue))
         {
            if (ObjectTypeParser.TryParseODataType(odataTypeValue, out var memberType))
            {
               groupMember.MemberType = memberType;
            }
            else
            {
               Trace.TraceInformation("Member type is marked as Unknown for member " + id + ": unknown member type " + odataTypeValue + ".");
               groupMember.MemberType = ObjectType.Unknown;
            }
         }
         else
         {
            Trace.TraceInformation("Member type is marked as Unknown for member " + id + ": there is no property " + odataType + ".");
            groupMember.MemberType = ObjectType.Unknown;
         }

         return groupMember;
      }
   }
}
