/*
 * Reads CSV one row at a time from a file or a stream. ReadRow runs a small state machine over the
 * characters: it peeks the next character, finds the move for the current state in a per-call
 * table, lets that move append to the current value or close it, and only then consumes the
 * character. A comma or a line break closes a value. A quoted value may hold commas, line breaks
 * and doubled quotes. A line counter kept across calls tags format errors with the line they came
 * from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ellavan.O365.Teams.Common.Logging;

namespace Ellavan.O365.Teams.Snapshots
{
    public class CsvStreamReader : StreamReader
    {
        /// <summary>
        /// Counts the '\n' characters read so far across all ReadRow calls, starting at 1, so
        /// errors report a one-based line.
        /// </summary>
        private int _currentLine = 1;

        public CsvStreamReader(string fullPath)
            : base(fullPath)
        {
        }

        public CsvStreamReader(Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// Returns null at end of stream, and also for a line holding no values, such as an empty
        /// line. Empty values inside a row come back as null. Example: a,"b""c", followed by CRLF
        /// gives a, b"c and null.
        /// </summary>
        public IReadOnlyList<string> ReadRow()
        {
            if (EndOfStream)
            {
                return null;
            }

            List<string> row = new List<string>();
            var state = State.Start;
            // Set after a comma and cleared whenever a value is added, so a line break right after
            // a comma still yields the trailing empty value.
            var afterSeparator = false;
            StringBuilder sbValue = new StringBuilder();

            // The '\0' key stands for any character that has no entry of its own. End has no table
            // because the loop stops as soon as End is reached. The moves are local functions that
            // capture row, sbValue and afterSeparator, so the table is rebuilt on each call.
            var _stateTransitions = new Dictionary<State, Dictionary<char?, DelegateMove>>
            {
                [State.Start] = new Dictionary<char?, DelegateMove>
                {
                    ['\r'] = MoveOnR_Loop,
                    ['\n'] = MoveOnN_End,
                    [','] = MoveOnSeparator_Start,
                    ['"'] = MoveOnQuote_BeginDoubleQuotedValue,
                    ['\0'] = MoveOnBaseChar_NextState
                },
                [State.ValueNotDone] = new Dictionary<char?, CsvStreamReader.DelegateMove>
                {
                    ['\r'] = MoveOnR_Start,
                    ['\n'] = MoveOnN_AddValue,
                    [','] = MoveOnSeparator_Start,
                    ['"'] = MoveToInvalidValue,
                    ['\0'] = MoveOnBaseChar_NextState
                },
                [State.InvalidValue] = new Dictionary<char?, CsvStreamReader.DelegateMove>
                {
                    ['\r'] = MoveOnR_Start,
                    ['\n'] = MoveOnN_AddValue,
                    ['"'] = MoveToInvalidValue,
                    [','] = MoveOnSeparator_Start,
                    ['\0'] = MoveOnBaseChar_InvalidValue
                },
                [State.BeginDoubleQuotedValue] = new Dictionary<char?, CsvStreamReader.DelegateMove>
                {
                    ['"'] = MoveOnQuote_EndQuotedValue,
                    ['\0'] = MoveOnChar_DoubleQuotedValue
                },
                [State.EndQuotedValue] = new Dictionary<char?, CsvStreamReader.DelegateMove>
                {
                    ['\r'] = MoveOnR_Start,
                    ['\n'] = MoveOnN_AddValue,
                    ['"'] = MoveOnQuote_EscapedQuote,
                    [','] = MoveOnSeparator_Start,
                    ['\0'] = MoveToInvalidValue
                },
            };

            // Holds the text of the current line for error messages. It is cleared at each '\n',
            // so it shows only what came after the last line break.
            StringBuilder sbLine = new StringBuilder();
            try
            {
                int iChar;
                char chr;

                // Peek chooses the move and Read consumes the character only afterwards. The '\n'
                // that leads to End is consumed too, and the state check runs before Peek, so the
                // first character of the next row is left unread.
                while (state != State.End && (iChar = Peek()) != -1)
                {
                    chr = (char)iChar;
                    sbLine.Append(chr);
                    if (chr == '\n')
                    {
                        _currentLine++;
                        sbLine.Clear();
                    }

                    if (!_stateTransitions.TryGetValue(state, out var transitionDictionary))
                    {
                        throw new InvalidOperationException("Unhadled transition State");
                    }

                    // A direct entry for the character wins; otherwise the '\0' mask applies.
                    if (!transitionDictionary.TryGetValue(chr, out var nextMoveFunction))
                    {
                        if (!transitionDictionary.TryGetValue('\0', out nextMoveFunction))
                            throw new InvalidOperationException("Transition doesn't have base char mask '\\0'");
                    }

                    state = nextMoveFunction(chr);

                    Read();
                }

                // Reached when the stream ended without a closing line break. An open value is
                // still added, while an unfinished quoted value is an error. Start adds nothing
                // here, so a comma at the very end of the stream leaves no trailing empty value.
                switch (state)
                {
                    // Add end value if exists
                    case State.ValueNotDone:
                    case State.InvalidValue:
                    case State.EndQuotedValue:
                        row.Add(sbValue.Length > 0 ? sbValue.ToString() : null);
                        break;
                    case State.BeginDoubleQuotedValue:
                        throw new FormatException("CSV format error (last column value was not properly terminated)");
                    default:
                        break;
                }
            }
            catch (FormatException ex)
            {
                // Rethrown with the line number and the text read so far on that line.
                throw new FormatException($"{ex.Message} at line {_currentLine}: {sbLine}");
            }
            catch (Exception e)
            {
                // Any other error is logged with the same position and then rethrown unchanged.
                Logger.Error($"Error happened while reading from CsvStream at line {_currentLine}: {sbLine}", e);
                throw;
            }

            return (row.Count > 0 ? row.ToArray() : null);

            // Closes the current value and stores empty text as null, so an empty field and ""
            // read the same.
            void AddValue()
            {
                row.Add(sbValue.Length > 0 ? sbValue.ToString() : null);
                sbValue.Clear();
                afterSeparator = false;
            }

            // For a '\r' in Start: if a comma came right before it, the pending empty value is
            // added here, and the following '\n' then ends the row.
            State MoveOnR_Loop(char ch) => AddEmptyLastValue(State.Start);

            State MoveOnN_End(char ch) => AddEmptyLastValue(State.End);

            // A separator just before the line break leaves an empty last value, kept as null
            // like any other empty value.
            State AddEmptyLastValue(State next)
            {
                if (afterSeparator) AddValue();
                return next;
            }

            // Adds the value that preceded the comma, or null when there was none, so a leading
            // comma or ,, gives null entries.
            State MoveOnSeparator_Start(char ch)
            {
                AddValue();
                afterSeparator = true;
                return State.Start;
            }

            State MoveOnQuote_BeginDoubleQuotedValue(char ch) => State.BeginDoubleQuotedValue;

            State MoveOnQuote_EndQuotedValue(char ch) => State.EndQuotedValue;

            // A quote inside an unquoted value, or any character after a closing quote, is not
            // stored. The value goes on reading in InvalidValue until a comma or a line break.
            State MoveToInvalidValue(char ch) => State.InvalidValue;

            // '\r' closes the value and returns to Start, where the '\n' of a CRLF then ends the
            // row without adding another value.
            State MoveOnR_Start(char ch)
            {
                AddValue();
                return State.Start;
            }

            State MoveOnN_AddValue(char ch)
            {
                AddValue();
                return State.End;
            }

            // Two quotes inside a quoted value store one quote and keep the value open.
            State MoveOnQuote_EscapedQuote(char ch)
            {
                sbValue.Append(ch);
                return State.BeginDoubleQuotedValue;
            }

            // Inside quotes every other character is stored, including commas, '\r' and '\n'; a
            // '\n' here still advances the line counter.
            State MoveOnChar_DoubleQuotedValue(char ch)
            {
                sbValue.Append(ch);
                return State.BeginDoubleQuotedValue;
            }

            // In InvalidValue ordinary characters are still stored; only quotes are dropped.
            State MoveOnBaseChar_InvalidValue(char ch)
            {
                sbValue.Append(ch);
                return State.InvalidValue;
            }

            State MoveOnBaseChar_NextState(char ch)
            {
                sbValue.Append(ch);
                return State.ValueNotDone;
            }
        }

        /// <summary>
        /// Each move takes the peeked character and returns the next state.
        /// </summary>
        private delegate State DelegateMove(char ch);

        /// <summary>
        /// EndQuotedValue is entered on any quote inside a quoted value, and the next character
        /// decides whether that quote was escaped or closing.
        /// </summary>
        private enum State
        {
            Start,
            ValueNotDone,
            InvalidValue,
            BeginDoubleQuotedValue,
            EndQuotedValue,
            End
        }
    }
}
