/*
 * Holds an immutable user made of an integer id and a login name, and turns it into a two-field
 * CSV line and back through CsvHelper.Join and CsvHelper.Split, so the field order ConvertToCsv
 * writes must match the order ConvertFromCsv reads.
 */
using System;
using System.Linq;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.SiteCollection
{
    internal class SPUser
    {
        // global identifier of the object
        private readonly int _id;

        // login name of the user
        private readonly string _name;


        public SPUser(int id, string name)
        {
            _id = id;
            _name = name;
        }


        public int Id { get { return _id; } }

        public string Name { get { return _name; } }


        public static string ConvertToCsv(SPUser user)
        {            
            return Ellavan.Spa.Common.Obsolete.Meissa_9_96.CsvHelper.Join(new[]
            {
                user.Id.ToString(),
                user.Name
            });
        }


        public static SPUser ConvertFromCsv(string csv)
        {
            var parts = Ellavan.Spa.Common.Obsolete.Meissa_9_96.CsvHelper.Split(csv, 2);
            
            // The id comes first and the login name second, as written by ConvertToCsv; int.Parse
            // throws if the first field is not an integer.
            return new SPUser(int.Parse(parts[0]), parts[1]);
        }
    }
}
