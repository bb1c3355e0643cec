// Written from its callers (049 Ellavan.Common.MicrosoftGraph, 101, 102): reads JSON text (Graph
// and Management Activity API replies) into JsonNode / JsonVal.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Ellavan.Common.AzureApi.JSON
{
    public static class JsonDeserializer
    {
        /// <summary>
        /// The objects of the text: a top-level object is one node, a top-level array gives each
        /// of its objects (other elements are left out); several top-level values may follow each
        /// other. Malformed text throws FormatException.
        /// </summary>
        public static IEnumerable<JsonNode> Deserialize(string json)
        {
            if (json == null)
                throw new ArgumentNullException(nameof(json));

            var reader = new Reader(json);
            var nodes = new List<JsonNode>();
            while (!reader.AtEnd())
            {
                var val = reader.ReadValue();
                if (val.Type == JsonValueType.ValueTypeObject)
                {
                    nodes.Add(val.GetNodeValue());
                }
                else if (val.Type == JsonValueType.ValueTypeArray)
                {
                    foreach (var item in val.GetValues())
                    {
                        if (item.Type == JsonValueType.ValueTypeObject)
                            nodes.Add(item.GetNodeValue());
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// Deserialize that gives false and null nodes instead of throwing.
        /// </summary>
        public static bool TryDeserialize(string json, out IEnumerable<JsonNode> nodes)
        {
            try
            {
                nodes = Deserialize(json);
                return true;
            }
            catch (FormatException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            nodes = null;
            return false;
        }

        /// <summary>
        /// One JSON value of any kind; text left after it throws FormatException.
        /// </summary>
        public static JsonVal DeserializeValue(string json)
        {
            if (json == null)
                throw new ArgumentNullException(nameof(json));

            var reader = new Reader(json);
            var val = reader.ReadValue();
            if (!reader.AtEnd())
                throw reader.Error("end of text");
            return val;
        }

        private sealed class Reader
        {
            private readonly string _text;
            private int _pos;

            public Reader(string text)
            {
                _text = text;
            }

            public bool AtEnd()
            {
                SkipWhitespace();
                return _pos >= _text.Length;
            }

            public FormatException Error(string expected)
            {
                return new FormatException(string.Format(CultureInfo.InvariantCulture,
                    "Invalid JSON at position {0}: {1} expected.", _pos, expected));
            }

            public JsonVal ReadValue()
            {
                SkipWhitespace();
                if (_pos >= _text.Length)
                    throw Error("a value");

                switch (_text[_pos])
                {
                    case '{':
                        return new JsonVal(ReadObject());
                    case '[':
                        return new JsonVal(ReadArray());
                    case '"':
                        return new JsonVal(ReadString(), true);
                    case 't':
                        return ReadLiteral("true");
                    case 'f':
                        return ReadLiteral("false");
                    case 'n':
                        ReadLiteral("null");
                        return new JsonVal();
                    default:
                        return new JsonVal(ReadNumber(), false);
                }
            }

            private JsonNode ReadObject()
            {
                var node = new JsonNode();
                _pos++; // '{'
                SkipWhitespace();
                if (Peek() == '}')
                {
                    _pos++;
                    return node;
                }
                while (true)
                {
                    SkipWhitespace();
                    if (Peek() != '"')
                        throw Error("a member name");
                    var name = ReadString();
                    SkipWhitespace();
                    Expect(':');
                    node.Properties[name] = ReadValue();
                    SkipWhitespace();
                    if (Peek() == ',')
                    {
                        _pos++;
                        continue;
                    }
                    Expect('}');
                    return node;
                }
            }

            private List<JsonVal> ReadArray()
            {
                var values = new List<JsonVal>();
                _pos++; // '['
                SkipWhitespace();
                if (Peek() == ']')
                {
                    _pos++;
                    return values;
                }
                while (true)
                {
                    values.Add(ReadValue());
                    SkipWhitespace();
                    if (Peek() == ',')
                    {
                        _pos++;
                        continue;
                    }
                    Expect(']');
                    return values;
                }
            }

            private string ReadString()
            {
                var sb = new StringBuilder();
                _pos++; // opening quote
                while (true)
                {
                    if (_pos >= _text.Length)
                        throw Error("closing quote");
                    char c = _text[_pos++];
                    if (c == '"')
                        return sb.ToString();
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    if (_pos >= _text.Length)
                        throw Error("escape character");
                    char e = _text[_pos++];
                    switch (e)
                    {
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case '/': sb.Append('/'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            if (_pos + 4 > _text.Length
                                || !int.TryParse(_text.Substring(_pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var code))
                                throw Error("four hex digits");
                            sb.Append((char)code);
                            _pos += 4;
                            break;
                        default:
                            _pos--;
                            throw Error("escape character");
                    }
                }
            }

            private JsonVal ReadLiteral(string literal)
            {
                if (string.CompareOrdinal(_text, _pos, literal, 0, literal.Length) != 0)
                    throw Error("a value");
                _pos += literal.Length;
                return new JsonVal(literal, false);
            }

            private string ReadNumber()
            {
                int start = _pos;
                if (Peek() == '-')
                    _pos++;
                int digits = _pos;
                while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || "+-.eE".IndexOf(_text[_pos]) >= 0))
                    _pos++;
                var number = _text.Substring(start, _pos - start);
                if (_pos == digits || !double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                {
                    _pos = start;
                    throw Error("a value");
                }
                return number;
            }

            private void Expect(char c)
            {
                if (Peek() != c)
                    throw Error("'" + c + "'");
                _pos++;
            }

            private char Peek()
            {
                return _pos < _text.Length ? _text[_pos] : '\0';
            }

            private void SkipWhitespace()
            {
                while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                    _pos++;
            }
        }
    }
}
