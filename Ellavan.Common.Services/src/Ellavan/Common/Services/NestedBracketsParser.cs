/*
 * Matches bracket pairs in a string using a stack of open positions, reporting each pair's start,
 * end and nesting depth, and rejects unbalanced input. The bracket characters default to square
 * brackets but can be set per instance.
 */
using System.Collections.Generic;

namespace Ellavan.Common.Services
{
    public class NestedBracketsParser
    {
        public static readonly char OpenBracketDefault = '[';
        public static readonly char CloseBracketDefault = ']';

        private readonly char _openBracket;
        private readonly char _closeBracket;

        public NestedBracketsParser()
            : this(OpenBracketDefault, CloseBracketDefault)
        {
        }

        public NestedBracketsParser(char openBracket, char closeBracket)
        {
            _openBracket = openBracket;
            _closeBracket = closeBracket;
        }

        public char OpenBracket
        {
            get { return _openBracket; }
        }

        public char CloseBracket
        {
            get { return _closeBracket; }
        }

        /// <summary>
        /// Pairs are listed as they close, so inner pairs come first: "[a[b]]" gives Start 2, End
        /// 4, Level 2, then Start 0, End 5, Level 1. An empty string succeeds with no pairs.
        /// </summary>
        public bool TryParse(string parseString, out IEnumerable<BracketPosition> bracketPositions)
        {
            var result = new List<BracketPosition>();
            var bracketPos = new Stack<int>();

            for (var i = 0; i < parseString.Length; i++)
            {
                // Close is checked before open, so if both characters are the same, every
                // occurrence counts as a closing one and the first fails.
                if (parseString[i] == CloseBracket)
                {
                    // Taken before the pop, so the outermost pair has Level 1.
                    var level = bracketPos.Count;
                    if (level == 0)
                    {
                        // A closing bracket with nothing open fails at once, discarding any pairs
                        // found so far.
                        bracketPositions = null;
                        return false;
                    }

                    var startPos = bracketPos.Pop();
                    var position = new BracketPosition
                    {
                        Start = startPos,
                        End = i,
                        Level = level
                    };

                    result.Add(position);

                }
                else if (parseString[i] == OpenBracket)
                {
                    bracketPos.Push(i);
                }
            }

            // Open brackets left on the stack at the end also make the input unbalanced.
            if (bracketPos.Count > 0)
            {
                bracketPositions = null;
                return false;
            }

            bracketPositions = result;
            return true;
        }

        public class BracketPosition
        {
            public int Start { get; set; }
            public int End { get; set; }
            public int Level { get; set; }
        }
    }
}
