/*
 * Translates a parsed AWK program into the text of one C program. Generate first walks all
 * statements and expressions to gather user variable names and declares them as static doubles. It
 * then emits main, which runs the Begin statements, loops over standard input one line at a time
 * through the record rules, and then runs the End statements. Expression and Condition lower AWK
 * expressions to C, using IsString to separate string values ($0, literals, listed functions) from
 * numbers. Every emitter writes through Line into the shared _output at the current _indent.
 */
using AwkCore.Syntax;
using System.Globalization;
using System.Text;

namespace AwkCore.CodeGen;

internal sealed class AwkCGenerator
{
    /// <summary>
    /// Calls to these names, matched case-insensitively, count as strings in IsString, so they
    /// print with fputs, compare with strcmp and cannot be assigned to the numeric variables.
    /// </summary>
    private static readonly HashSet<string> StringReturningFunctions = new(StringComparer.OrdinalIgnoreCase)
    {
        "rb_args_get", "rb_args_option", "rb_env_get", "rb_json_load", "rb_json_get_text", "rb_json_encode",
        "rb_json_get_string_path", "rb_crypto_base64_text", "rb_crypto_base64_decode_text", "rb_crypto_hex_text",
        "rb_crypto_hex_decode_text", "rb_crypto_sha1_text", "rb_crypto_sha224_text", "rb_crypto_sha256_text",
        "rb_hash_sha256_hex", "rb_base64_encode", "rb_base64_decode", "rb_datetime_format_value",
        "rb_time_iso8601", "KEYBOARD_READ_CHARACTER",
    };

    /// <summary>
    /// NR is kept out of this set because it maps to the separate long counter, and declaring it
    /// again as a double would clash in C.
    /// </summary>
    private readonly HashSet<string> _variables = new(StringComparer.Ordinal);
    private readonly StringBuilder _output = new();
    private int _indent;
    /// <summary>
    /// True while emitting statements that run once per input record, the only place `next` is
    /// accepted.
    /// </summary>
    private bool _inRecordRule;

    public string Generate(AwkProgram program)
    {
        _variables.Clear();
        Collect(program.Begin);
        foreach (var rule in program.Rules) { if (rule.Pattern is not null) Collect(rule.Pattern); Collect(rule.Statements); }
        Collect(program.End);

        _output.Clear();
        _indent = 0;
        Line("#include <stdio.h>");
        Line("#include <string.h>");
        Line();
        Line("static char __awk_record[4096];");
        Line("static long __awk_NR;");
        // Sorting makes the same program yield the same C text; static storage starts each
        // variable at 0, as AWK variables do.
        foreach (var variable in _variables.Order(StringComparer.Ordinal)) Line($"static double {VariableName(variable)};");
        Line();
        Line("int main(void)");
        Line("{");
        _indent++;
        EmitStatements(program.Begin, false);
        // fgets keeps the line ending, so the next lines strip a trailing LF and then a CR; a CRLF
        // line "ab\r\n" ends as "ab".
        Line("while (fgets(__awk_record, sizeof __awk_record, stdin) != NULL)");
        Line("{");
        _indent++;
        Line("++__awk_NR;");
        Line("size_t __awk_len = strlen(__awk_record);");
        Line("if (__awk_len > 0 && __awk_record[__awk_len - 1] == '\\n') __awk_record[--__awk_len] = '\\0';");
        Line("if (__awk_len > 0 && __awk_record[__awk_len - 1] == '\\r') __awk_record[--__awk_len] = '\\0';");
        // Each rule's body sits directly inside the while loop, so the `continue` emitted for
        // `next` skips the remaining rules and reads the next line.
        foreach (var rule in program.Rules)
        {
            if (rule.Pattern is null) { EmitStatements(rule.Statements, true); continue; }
            Line($"if ({Condition(rule.Pattern)})");
            Line("{");
            _indent++;
            EmitStatements(rule.Statements, true);
            _indent--;
            Line("}");
        }
        _indent--;
        Line("}");
        // End statements run after the loop, when __awk_NR holds the total record count.
        EmitStatements(program.End, false);
        Line("return 0;");
        _indent--;
        Line("}");
        return _output.ToString();
    }

    private void EmitStatements(IReadOnlyList<AwkStatement> statements, bool inRecordRule)
    {
        // Saving and restoring the flag lets a nested block inherit the caller's setting without
        // changing it for later statements, even when emission throws.
        var previous = _inRecordRule;
        _inRecordRule = inRecordRule;
        try { foreach (var statement in statements) EmitStatement(statement); }
        finally { _inRecordRule = previous; }
    }

    private void EmitStatement(AwkStatement statement)
    {
        switch (statement)
        {
            case AwkPrint print:
                var values = print.Values.Count > 0 ? print.Values : [new AwkRecord()];
                for (var index = 0; index < values.Count; index++)
                {
                    if (index > 0) Line("fputc(' ', stdout);");
                    // Numbers print through %.15g, so 3.0 prints as 3 and 0.1 + 0.2 prints as 0.3.
                    Line(IsString(values[index]) ? $"fputs({Expression(values[index])}, stdout);" : $"printf(\"%.15g\", (double)({Expression(values[index])}));");
                }
                Line("fputc('\\n', stdout);");
                break;
            case AwkAssignment assignment:
                if (assignment.Name == "NR") throw new FormatException("'NR' is read-only.");
                // Every variable is a C double, so a string value has nowhere to go.
                if (IsString(assignment.Value)) throw new FormatException("AWK variables in this subset hold numeric values only.");
                Line($"{VariableName(assignment.Name)} = (double)({Expression(assignment.Value)});");
                break;
            case AwkIf conditional:
                Line($"if ({Condition(conditional.Condition)})");
                EmitBody(conditional.Then);
                if (conditional.Else is not null) { Line("else"); EmitBody(conditional.Else); }
                break;
            case AwkNext:
                if (!_inRecordRule) throw new FormatException("'next' is only valid inside a record rule.");
                // No statement emits a loop, so `continue` always reaches the per-record while
                // loop.
                Line("continue;");
                break;
            case AwkBlock block:
                Line("{");
                _indent++;
                EmitStatements(block.Statements, _inRecordRule);
                _indent--;
                Line("}");
                break;
            default:
                throw new InvalidOperationException($"Unsupported AWK statement node: {statement.GetType().Name}.");
        }
    }

    private void EmitBody(AwkStatement statement)
    {
        // A block's statements go into a single pair of braces. Any other statement is braced too,
        // because a print spans several C lines and an unbraced if would govern only the first.
        if (statement is AwkBlock block) { Line("{"); _indent++; EmitStatements(block.Statements, _inRecordRule); _indent--; Line("}"); return; }
        Line("{");
        _indent++;
        EmitStatement(statement);
        _indent--;
        Line("}");
    }

    /// <summary>
    /// Every compound result is parenthesised, so the C text keeps the tree's grouping whatever C's
    /// precedence would do: a - (b - c) becomes (__awk_var_a - (__awk_var_b - __awk_var_c)).
    /// </summary>
    private string Expression(AwkExpression expression)
    {
        // Arm order matters: the == and != arm must come before the general string arm, which
        // would otherwise reject $0 == "x" instead of emitting (strcmp(__awk_record, "x") == 0).
        return expression switch
        {
            // AWK numbers are doubles: a literal of digits alone gets ".0", so C neither divides it as
            // an integer nor reads a leading zero as octal.
            AwkNumber number => number.Value.All(char.IsAsciiDigit) ? number.Value + ".0" : number.Value,
            AwkString text => StringLiteral(text.Value),
            AwkVariable variable => VariableName(variable.Name),
            AwkRecord => "__awk_record",
            AwkCall { Name: var name, Arguments.Count: 0 } when name.Equals("KEYBOARD_READ_CHARACTER", StringComparison.OrdinalIgnoreCase) => "rb_keyboard_read_character()",
            AwkCall call => $"{call.Name}({string.Join(", ", call.Arguments.Select(Expression))})",
            AwkUnary unary => IsString(unary.Operand) ? throw new FormatException("Unary numeric operators cannot be applied to strings or $0.") : $"({unary.Operator}{Expression(unary.Operand)})",
            AwkBinary binary when binary.Operator is "==" or "!=" => IsString(binary.Left) && IsString(binary.Right)
                ? $"(strcmp({Expression(binary.Left)}, {Expression(binary.Right)}) {binary.Operator} 0)"
                : IsString(binary.Left) || IsString(binary.Right) ? throw new FormatException("String equality requires two strings (a string literal or $0).") : $"({Expression(binary.Left)} {binary.Operator} {Expression(binary.Right)})",
            AwkBinary { Operator: "+" or "-" or "*" or "/" } binary when IsString(binary.Left) || IsString(binary.Right) => throw new FormatException("Arithmetic operators require numeric values."),
            AwkBinary binary when IsString(binary.Left) || IsString(binary.Right) => throw new FormatException("String values support equality comparisons only."),
            AwkBinary binary => $"({Expression(binary.Left)} {binary.Operator} {Expression(binary.Right)})",
            _ => throw new InvalidOperationException($"Unsupported AWK expression node: {expression.GetType().Name}."),
        };
    }

    /// <summary>
    /// Only the node's shape decides: a variable is always numeric, and a call is a string only
    /// when its name is listed.
    /// </summary>
    private static bool IsString(AwkExpression expression) => expression is AwkString or AwkRecord || expression is AwkCall call && StringReturningFunctions.Contains(call.Name);

    /// <summary>
    /// A string is true when non-empty, so an empty input line makes a bare $0 pattern false. A
    /// number passes through, and C treats nonzero as true.
    /// </summary>
    private string Condition(AwkExpression expression) => IsString(expression) ? $"(*{Expression(expression)} != '\\0')" : Expression(expression);

    /// <summary>
    /// Follows the same tree as the emitters, so every variable read or assigned anywhere, patterns
    /// included, gets a declaration; `next` holds no names and matches no case.
    /// </summary>
    private void Collect(IReadOnlyList<AwkStatement> statements)
    {
        foreach (var statement in statements)
            switch (statement)
            {
                case AwkAssignment assignment:
                    if (assignment.Name != "NR") _variables.Add(assignment.Name);
                    Collect(assignment.Value);
                    break;
                case AwkPrint print:
                    foreach (var value in print.Values) Collect(value);
                    break;
                case AwkIf conditional:
                    Collect(conditional.Condition);
                    Collect(conditional.Then);
                    if (conditional.Else is not null) Collect(conditional.Else);
                    break;
                case AwkBlock block:
                    Collect(block.Statements);
                    break;
            }
    }

    private void Collect(AwkStatement statement) => Collect([statement]);

    private void Collect(AwkExpression expression)
    {
        switch (expression)
        {
            case AwkVariable variable when variable.Name != "NR": _variables.Add(variable.Name); break;
            case AwkCall call: foreach (var argument in call.Arguments) Collect(argument); break;
            case AwkUnary unary: Collect(unary.Operand); break;
            case AwkBinary binary: Collect(binary.Left); Collect(binary.Right); break;
        }
    }

    /// <summary>
    /// Characters outside ASCII letters and digits become "_" plus four hex digits of their code,
    /// and an underscore becomes "__", so "é" ("_00E9") and "_00E9" ("__00E9") stay apart. The
    /// prefix keeps names clear of C keywords.
    /// </summary>
    private static string VariableName(string name) => name == "NR" ? "__awk_NR" : "__awk_var_" + string.Concat(name.Select(character => char.IsAsciiLetterOrDigit(character) ? character.ToString() : character == '_' ? "__" : $"_{((int)character).ToString("X4", CultureInfo.InvariantCulture)}"));

    /// <summary>
    /// Backslashes are doubled first, because the later replacements insert backslashes of their
    /// own that must stay single; a tab becomes the two characters \t.
    /// </summary>
    private static string StringLiteral(string value) => "\"" + value.Replace("\\", "\\\\", StringComparison.Ordinal).Replace("\"", "\\\"", StringComparison.Ordinal).Replace("\n", "\\n", StringComparison.Ordinal).Replace("\r", "\\r", StringComparison.Ordinal).Replace("\t", "\\t", StringComparison.Ordinal) + "\"";

    private void Line(string text = "")
    {
        // Blank lines get no indentation; other lines get four spaces per _indent level.
        if (text.Length > 0) _output.Append(' ', _indent * 4).Append(text);
        _output.AppendLine();
    }
}
