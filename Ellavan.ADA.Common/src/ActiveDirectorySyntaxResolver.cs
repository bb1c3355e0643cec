/*
 * Maps an attribute's syntax string, OM syntax number and OM object class to an
 * ActiveDirectorySyntax value by scanning a static table of matchers. The first entry that matches
 * wins, and its position in the table becomes the enum value, so the table order must follow the
 * enum's numbering.
 */
using System.DirectoryServices.ActiveDirectory;

internal sealed class ActiveDirectorySyntaxResolver
{
    private static readonly BinaryAttributeValue _omObjectClassA;
    private static readonly BinaryAttributeValue _omObjectClassB;
    private static readonly BinaryAttributeValue _omObjectClassC;
    private static readonly BinaryAttributeValue _omObjectClassD;
    private static readonly BinaryAttributeValue _omObjectClassE;
    private static readonly BinaryAttributeValue _omObjectClassF;
    private static readonly BinaryAttributeValue _omObjectClassG;
    private static int _syntaxCount;
    private static readonly SyntaxMatcher[] _syntaxMatchers;

    public ActiveDirectorySyntax FindSyntax(string attributeSyntax, int omSyntax, BinaryAttributeValue omObjectClass)
    {
        // Only the first _syntaxCount entries are scanned, and a new probe matcher is built from
        // the inputs on every pass; when nothing matches, ActiveDirectoryOperationException is
        // thrown after the loop.
        for (int index = 0; index < _syntaxCount; index++)
        {
            if (_syntaxMatchers[index].Matches(new SyntaxMatcher(attributeSyntax, omSyntax, omObjectClass)))
            {
                return (ActiveDirectorySyntax)index;
            }
        }

        throw new ActiveDirectoryOperationException(ResourceStrings.GetString(-1402997078));
    }
}
