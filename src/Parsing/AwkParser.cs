/*
 * Turns a token list into an AwkProgram by recursive descent. Parse loops over top-level BEGIN
 * blocks, END blocks and pattern-action rules. Blocks and statements go through
 * ParseBlockAfterOpen and ParseStatement, and expressions go through precedence climbing in
 * ParseExpression with ParseUnary for operands. All methods share the single cursor _position, and
 * Current and Peek clamp reads to the last token. Every syntax error is a FormatException carrying
 * the offending token's line and column.
 */
using AwkCore.Lexing;
using AwkCore.Syntax;

namespace AwkCore.Parsing;

internal sealed class AwkParser(IReadOnlyList<AwkToken> tokens)
{
    private readonly IReadOnlyList<AwkToken> _tokens = tokens;
    /// <summary>
    /// Index of the current token; Advance moves it forward, and the if-statement branch rewinds it
    /// directly.
    /// </summary>
    private int _position;

    /// <summary>
    /// Several BEGIN or END blocks are concatenated, in source order, into one statement list each.
    /// </summary>
    public AwkProgram Parse()
    {
        var beginStatements = new List<AwkStatement>();
        var endStatements = new List<AwkStatement>();
        var rules = new List<AwkRule>();

        SkipSeparators();
        while (Current.Kind != AwkTokenKind.End)
        {
            switch (Current.Kind)
            {
                case AwkTokenKind.Identifier when Current.Text == "BEGIN":
                    Advance();
                    beginStatements.AddRange(ParseBlock().Statements);
                    break;

                case AwkTokenKind.Identifier when Current.Text == "END":
                    Advance();
                    endStatements.AddRange(ParseBlock().Statements);
                    break;

                default:
                    // A rule without a pattern starts straight at "{", which Match consumes. For a
                    // rule such as `x > 1 { print }`, the pattern is parsed first and then "{" is
                    // required.
                    var pattern = Match("{") ? null : ParseExpression();
                    if (pattern is not null)
                    {
                        Expect("{");
                    }
                    rules.Add(new AwkRule(pattern, ParseBlockAfterOpen().Statements));
                    break;
            }

            SkipSeparators();
        }

        return new AwkProgram(beginStatements, rules, endStatements);
    }

    private AwkBlock ParseBlock()
    {
        Expect("{");
        return ParseBlockAfterOpen();
    }

    /// <summary>
    /// Assumes "{" was already consumed. Statements need a newline or ';' between them, so `{ print
    /// x print y }` throws at the second print. Hitting End before "}" makes Expect throw.
    /// </summary>
    private AwkBlock ParseBlockAfterOpen()
    {
        var statements = new List<AwkStatement>();
        SkipSeparators();

        while (!Check("}") && Current.Kind != AwkTokenKind.End)
        {
            statements.Add(ParseStatement());
            if (!Check("}") && Current.Kind is not AwkTokenKind.NewLine and not AwkTokenKind.End && !Check(";"))
            {
                throw Error(Current, "Expected a line break or ';' between statements.");
            }
            SkipSeparators();
        }

        Expect("}");
        return new AwkBlock(statements);
    }

    private AwkStatement ParseStatement()
    {
        if (Match("{"))
        {
            return ParseBlockAfterOpen();
        }

        if (Current.Kind == AwkTokenKind.Identifier && Current.Text == "print")
        {
            Advance();
            var arguments = new List<AwkExpression>();
            // A bare print, followed directly by a separator, "}" or End, gets an empty argument
            // list.
            if (Current.Kind is not AwkTokenKind.NewLine and not AwkTokenKind.End && !Check("}") && !Check(";"))
            {
                arguments.Add(ParseExpression());
                while (Match(","))
                {
                    arguments.Add(ParseExpression());
                }
            }
            return new AwkPrint(arguments);
        }

        if (Current.Kind == AwkTokenKind.Identifier && Current.Text == "if")
        {
            Advance();
            Expect("(");
            var condition = ParseExpression();
            Expect(")");
            var then = ParseStatement();
            // Separators are skipped so an else may sit on a later line. If none follows, the
            // cursor is rewound so the newline still separates statements: without the rewind, `if
            // (x) print` then a newline then `print` would fail the separator check in
            // ParseBlockAfterOpen.
            var saved = _position;
            SkipSeparators();
            AwkStatement? elseStatement;
            if (Current is { Kind: AwkTokenKind.Identifier, Text: "else" })
            {
                elseStatement = ParseElse();
            }
            else
            {
                elseStatement = null;
            }
            if (elseStatement is null)
            {
                _position = saved;
            }
            return new AwkIf(condition, then, elseStatement);
        }

        if (Current.Kind == AwkTokenKind.Identifier && Current.Text == "next")
        {
            Advance();
            return new AwkNext();
        }

        // One token of lookahead tells an assignment apart; only a plain identifier can be a
        // target.
        if (Current.Kind == AwkTokenKind.Identifier && Peek(1) is { Kind: AwkTokenKind.Symbol, Text: "=" })
        {
            var target = Advance().Text;
            Advance();
            return new AwkAssignment(target, ParseExpression());
        }

        throw Error(Current, "Expected print, an assignment, if, next, or a block.");
    }

    private AwkStatement ParseElse()
    {
        Advance();
        return ParseStatement();
    }

    /// <summary>
    /// Precedence climbing: the right operand only takes operators of higher precedence, so equal
    /// levels associate left. For `a - b - c`, ParseExpression(5) returns just b, giving (a - b)
    /// and then ((a - b) - c). For `a + b * c`, the right side takes b * c because "*" has
    /// precedence 5.
    /// </summary>
    private AwkExpression ParseExpression(int minimumPrecedence = 0)
    {
        var left = ParseUnary();
        while (true)
        {
            var precedence = Current.Kind == AwkTokenKind.Symbol ? GetPrecedence(Current.Text) : -1;
            if (precedence < minimumPrecedence)
            {
                break;
            }

            var op = Advance().Text;
            var right = ParseExpression(precedence + 1);
            left = new AwkBinary(left, op, right);
        }
        return left;
    }

    private AwkExpression ParseUnary()
    {
        // Unary operators apply only to the next unary operand, so `-a * b` is (-a) * b; the
        // recursion allows `!!x`.
        if (Current is { Kind: AwkTokenKind.Symbol, Text: "!" or "-" })
        {
            var op = Advance();
            return new AwkUnary(op.Text, ParseUnary());
        }

        // The parenthesized expression is returned without a wrapper node.
        if (Match("("))
        {
            var expression = ParseExpression();
            Expect(")");
            return expression;
        }

        // Consumes any token. An identifier immediately followed by "(" becomes a call.
        var token = Advance();
        if (token.Kind == AwkTokenKind.Identifier && Match("("))
        {
            var arguments = new List<AwkExpression>();
            if (!Check(")"))
            {
                arguments.Add(ParseExpression());
                while (Match(","))
                {
                    arguments.Add(ParseExpression());
                }
            }
            Expect(")");
            return new AwkCall(token.Text, arguments);
        }

        // Keywords are rejected as variables. An End token lands in the last arm, because Advance
        // does not move past it.
        return token.Kind switch
        {
            AwkTokenKind.Number => new AwkNumber(token.Text),
            AwkTokenKind.String => new AwkString(token.Text),
            AwkTokenKind.Identifier when token.Text is not ("BEGIN" or "END" or "print" or "if" or "else" or "next") => new AwkVariable(token.Text),
            AwkTokenKind.Identifier => throw Error(token, $"'{token.Text}' cannot be used as an expression."),
            AwkTokenKind.Record => new AwkRecord(),
            _ => throw Error(token, "Expected a number, string, variable, function call, $0, or parenthesized expression.")
        };
    }

    /// <summary>
    /// Symbols not listed get -1, which ends the expression in ParseExpression.
    /// </summary>
    private static int GetPrecedence(string op) => op switch
    {
        "||" => 1,
        "&&" => 2,
        "==" or "!=" or "<=" or ">=" or "<" or ">" => 3,
        "+" or "-" => 4,
        "*" or "/" => 5,
        _ => -1
    };

    private bool Match(string text)
    {
        if (!Check(text))
        {
            return false;
        }
        Advance();
        return true;
    }
    /// <summary>
    /// Only Symbol tokens match, so identifiers or strings with the same text never do.
    /// </summary>
    private bool Check(string text) => Current.Kind == AwkTokenKind.Symbol && Current.Text == text;

    private void Expect(string text)
    {
        if (!Match(text))
        {
            throw Error(Current, $"Expected '{text}'.");
        }
    }

    /// <summary>
    /// Never steps past an End token, so loops that test for End always terminate.
    /// </summary>
    private AwkToken Advance()
    {
        var token = Current;
        if (token.Kind != AwkTokenKind.End)
        {
            _position++;
        }
        return token;
    }

    private AwkToken Peek(int offset) => _tokens[Math.Min(_position + offset, _tokens.Count - 1)];
    private AwkToken Current => _tokens[Math.Min(_position, _tokens.Count - 1)];

    /// <summary>
    /// Newlines and ';' act as interchangeable separators, and a run of them is skipped together.
    /// </summary>
    private void SkipSeparators()
    {
        while (Current.Kind == AwkTokenKind.NewLine || Check(";"))
        {
            Advance();
        }
    }

    private static FormatException Error(AwkToken token, string message) =>
        new($"Line {token.Line}, column {token.Column}: {message}");
}
