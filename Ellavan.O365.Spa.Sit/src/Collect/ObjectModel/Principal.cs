namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class Principal
    {
        // [#7406] There might be more than one Person with the same Id, but the difference is in CustomClaim Logic.
        // E.g. "c:0(.s|true" is person from AD, while "c:0(.s|false" is from Custom DB.
        public long Id { get; set; }

        /// <summary>
        /// Nothing here requires both to be set.
        /// </summary>
        public string AadId { get; set; }

        // Unique Identifier.
        public string LoginName { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Can be null for special Principals such as "Everyone".
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Email may be null for special principals, so code that keys on principals should use
        /// LoginName, not Email.
        /// </summary>
        public PrincipalType PrincipalType { get; set; }

        public bool IsSiteAdmin { get; set; }
    }
}
