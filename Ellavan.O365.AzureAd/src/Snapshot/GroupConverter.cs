/*
 * Turns one stored text line into a Group. The line is split into key-value pairs and must contain
 * an object id. Every other field is then read through a PropertyConverter bound to that id, with
 * a default passed for each field.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    using System;
    using System.Collections.Generic;

    using global::Ellavan.AzureAd.Snapshot;
    using global::Ellavan.Common.AzureApi;
    using global::Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

    using global::Ellavan.Common.Services.Time;

    public class GroupConverter
    {
        public static Group Convert(string line)
        {
            var keyValues = line.ConvertFromStorageString();

            // A line without a usable object id yields null, so callers must expect null for any
            // line.
            if (!PropertyConverter.TryGetId(keyValues, line, StorageStringConvertor.ObjectIdPropName, out Guid groupMail))
            {
                return null;
            }

            var pc = new PropertyConverter(keyValues, groupMail);

            Group result = new Group { ObjectId = groupMail };

            result.DisplayName = pc.GetValue(GraphConstants.DisplayNameFieldName, string.Empty, true);
            result.Description = pc.GetValue(GraphConstants.DescriptionFieldName, string.Empty, false);
            result.Mail = pc.GetValue(GraphConstants.MailFieldName, string.Empty, false);

            // The members field holds a JSON array of Graph objects. Each ObjectId that parses as
            // a Guid is appended to Members; any other value is traced through TraceWrongValue and
            // skipped.
            pc.SafePropAction(GraphConstants.MembersFieldName,
                              x =>
                                  {
                                      var members = PropertyConverter.DeserializeJsonProp<List<MsGraphObject>>(x);

                                      foreach (var member in members)
                                      {
                                          if (!Guid.TryParse(member.ObjectId, out var val))
                                          {
                                              pc.TraceWrongValue("groupMember", member.ObjectId);
                                              continue;
                                          }

                                          result.Members.Add(val);
                                      }
                                  });

            result.SecurityEnabled = pc.GetBoolValue(GraphConstants.SecurityEnabledFieldName, false, traceEmpty: true);
            result.MailEnabled = pc.GetBoolValue(GraphConstants.MailEnabledFieldName, false, traceEmpty: true);

            // When this field is present, the deserialized list replaces the empty default list.
            pc.SafePropAction(GraphConstants.GroupTypesFieldName,
                               x =>
                               {
                                   result.GroupTypes = PropertyConverter.DeserializeJsonProp<List<string>>(x);
                               });

            // DateTimeFunctions.MinValueUtc is passed as the default, and traceEmpty is false
            // here, unlike for the two flags above.
            result.CreatedDateTime = pc.GetDateTimeValue(
                GraphConstants.CreatedDateTimeFieldName,
                DateTimeFunctions.MinValueUtc,
                traceEmpty: false);

            return result;
        }
    }
}
