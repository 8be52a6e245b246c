/*
 * Turns AWK source text into a flat token list, recording the line and column where each token
 * starts so every error can name its position. Lex dispatches on the current character to the Read
 * helpers. Each helper consumes characters through Advance, the only method that moves _position
 * and updates _line and _column. Whitespace and comments produce no tokens, but newlines do, and
 * an End token always closes the list.
 */
using System.Globalization;
using System.Text;

namespace AwkCore.Lexing;

internal sealed class AwkLexer
{
    private readonly string _source;
    private int _position;
    private int _line;
    private int _column;

    public AwkLexer(string source)
    {
        _source = source;
        _line = 1;
        _column = 1;
    }

    public IReadOnlyList<AwkToken> Lex()
    {
        var tokens = new List<AwkToken>();
        while (_position < _source.Length)
        {
            var character = _source[_position];
            // CR is skipped like a space, so CRLF input yields the same single NewLine token as
            // LF.
            if (character is ' ' or '\t' or '\r') { Advance(); continue; }
            if (character == '\n') { tokens.Add(new AwkToken(AwkTokenKind.NewLine, "\\n", _line, _column)); Advance(); continue; }
            // The comment stops before its newline, so the NewLine token is still produced.
            if (character == '#') { while (_position < _source.Length && _source[_position] != '\n') Advance(); continue; }
            // char.IsLetter also accepts non-ASCII letters, which the generator's VariableName
            // escapes into C names.
            if (char.IsLetter(character) || character == '_') { tokens.Add(ReadIdentifier()); continue; }
            // A dot starts a number only when a digit follows, so .5 lexes as a number and a lone
            // dot is an unexpected character.
            if (char.IsDigit(character) || character == '.' && Peek(1) is >= '0' and <= '9') { tokens.Add(ReadNumber()); continue; }
            if (character == '"') { tokens.Add(ReadString()); continue; }
            if (character == '$')
            {
                var line = _line; var column = _column;
                Advance();
                // Any other field, such as $1, is rejected at the position of the dollar sign.
                if (_position >= _source.Length || _source[_position] != '0')
                    throw Error(line, column, "Only $0 (the current input record) is supported.");
                Advance();
                tokens.Add(new AwkToken(AwkTokenKind.Record, "$0", line, column));
                continue;
            }

            var characterLine = _line; var characterColumn = _column;
            // Two-character operators are tried before single ones, so == becomes one token rather
            // than two = tokens.
            var two = _position + 1 < _source.Length ? _source.Substring(_position, 2) : string.Empty;
            if (two is "==" or "!=" or "<=" or ">=" or "&&" or "||") { tokens.Add(new AwkToken(AwkTokenKind.Symbol, two, characterLine, characterColumn)); Advance(); Advance(); continue; }
            if ("{}(),;+-*/!<>=".Contains(character)) { tokens.Add(new AwkToken(AwkTokenKind.Symbol, character.ToString(), characterLine, characterColumn)); Advance(); continue; }
            throw Error(characterLine, characterColumn, $"Unexpected character '{character}'.");
        }

        tokens.Add(new AwkToken(AwkTokenKind.End, string.Empty, _line, _column));
        return tokens;
    }

    private AwkToken ReadIdentifier()
    {
        var start = _position; var line = _line; var column = _column;
        while (_position < _source.Length && (char.IsLetterOrDigit(_source[_position]) || _source[_position] == '_')) Advance();
        return new AwkToken(AwkTokenKind.Identifier, _source[start.._position], line, column);
    }

    private AwkToken ReadNumber()
    {
        var start = _position; var line = _line; var column = _column; var hasExponent = false;
        while (_position < _source.Length)
        {
            var character = _source[_position];
            // Dots are accepted freely while scanning; a text like 1.2.3, or a bare exponent like
            // 1e, is then rejected by the parse check below.
            if (char.IsDigit(character) || character == '.') { Advance(); continue; }
            if (character is 'e' or 'E' && !hasExponent)
            {
                hasExponent = true; Advance();
                if (_position < _source.Length && _source[_position] is '+' or '-') Advance();
                continue;
            }
            break;
        }

        var text = _source[start.._position];
        // The parse result is discarded; only the validated text is kept, and the generator later
        // emits it into the C source as a double constant.
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) throw Error(line, column, $"Invalid number '{text}'.");
        return new AwkToken(AwkTokenKind.Number, text, line, column);
    }

    private AwkToken ReadString()
    {
        var line = _line; var column = _column;
        Advance(); var value = new StringBuilder();
        while (_position < _source.Length && _source[_position] != '"')
        {
            // Errors inside a string report the position of the opening quote.
            if (_source[_position] == '\n') throw Error(line, column, "String literals cannot span lines.");
            // Only \n, \r and \t are translated; any other escaped character is kept as itself, so
            // \" yields a quote and \\ one backslash. A backslash as the last source character is
            // appended literally, and the literal is then reported unterminated.
            if (_source[_position] == '\\' && _position + 1 < _source.Length)
            {
                Advance();
                value.Append(_source[_position] switch { 'n' => '\n', 'r' => '\r', 't' => '\t', var escaped => escaped });
                Advance(); continue;
            }
            value.Append(_source[_position]); Advance();
        }
        if (_position >= _source.Length) throw Error(line, column, "Unterminated string literal.");
        Advance();
        return new AwkToken(AwkTokenKind.String, value.ToString(), line, column);
    }

    private char Peek(int offset) => _position + offset < _source.Length ? _source[_position + offset] : '\0';

    private void Advance()
    {
        // The column restarts at 1 after a newline, so positions stay one-based.
        if (_source[_position++] == '\n') { _line++; _column = 1; return; }
        _column++;
    }

    private static FormatException Error(int line, int column, string message) => new($"Line {line}, column {column}: {message}");
}
