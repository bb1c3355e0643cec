// Part of Ellavan.IUT.Library, missing from the tree and written from its caller (005
// InactiveUserReportMailer): the tracker's process-wide settings, set by the program that runs it.
namespace Ellavan.IUT.Library
{
    public static class Globals
    {
        /// <summary>Above 0, the mailer traces each user it leaves out of the report.</summary>
        public static int TraceLevel;

        /// <summary>The product is licensed in full (not a trial): picks the report templates.</summary>
        public static bool MbFullVersion;
    }
}
