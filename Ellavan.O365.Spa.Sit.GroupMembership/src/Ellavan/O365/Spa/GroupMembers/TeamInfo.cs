namespace Ellavan.O365.Spa.GroupMembers
{
    /// <summary>
    /// Contains Team or Group or Channel info. if it has an ID it means it was internally obtained and it can be incorporate to context
    /// </summary>
    public class TeamInfo
    {
        readonly string _name;
        readonly string _groupMail;
        readonly string _id;
        readonly bool _defaultChannel;
        /// <summary>
        /// Arguments are stored as given, with no null checks, so any property may be null.
        /// </summary>
        public TeamInfo(string name, string id, string groupMail, bool defaultChannel)
        {
            _name = name;
            _id = id;
            _groupMail = groupMail;
            _defaultChannel = defaultChannel;
        }
        public string Name{ get { return _name; } }
        public string GroupMail{ get { return _groupMail; } }
        public string Id{ get { return _id; } }
        /// <summary>
        /// Tells whether this entry describes a team's default channel.
        /// </summary>
        public bool DefaultChannel { get { return _defaultChannel; } }
    } //class TeamInfo
}
