/*
 * Collects deserialized objects passed to Evaluate whose type name equals the name given to the
 * constructor, keeping each object's string-typed members as a name-to-value map. A set of seen
 * Guids makes any later object with an already seen Guid be ignored, so each object is captured
 * once, in the order it was first evaluated. GetStringProperties returns the list built so far.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.ExchangeServer.PowershellDataConverter;
using Ellavan.Common.Services.Serialization.Deserialized;
using Ellavan.Common.Services.Serialization.Primitivizer;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    public class StringEnvironment : RuntimeEnvironment
    {
        private readonly string _type;
        private readonly List<Dictionary<string, string>> _objects = new List<Dictionary<string, string>>();
        private readonly HashSet<Guid> _seenGuids = new HashSet<Guid>();

        public StringEnvironment(string type)
        {
            _type = type;
        }

        public override void Evaluate(DeserializedClass instance)
        {
            var id = instance.Type?.Name;
            if (id == _type)
            {
                if (_seenGuids.Add(instance.Guid))
                {
                    _objects.Add(ExtractStringProperties(instance));
                }
            }
        }

        public List<Dictionary<string, string>> GetStringProperties()
        {
            return _objects;
        }

        private static Dictionary<string, string> ExtractStringProperties(DeserializedClass instance)
        {
            // Keys compare ignoring case, so two members whose corrected names differ only in case
            // make Add throw.
            var @object = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in instance.Members)
            {
                // Only DeserializedMember items typed as strings are kept. The value is cast to
                // DeserializedPrimitive, which throws if it is anything else, and a non-string
                // inner value becomes null through the as cast.
                if (item is DeserializedMember deserializedMember && item.Type.Name == Primitive.String)
                {
                    var name = DataExtractor.CorrectMemberName(deserializedMember.Name);
                    string value = ((DeserializedPrimitive)deserializedMember.Value).Value as string;
                    @object.Add(name, value);
                }
            }

            return @object;
        }
    }
}
