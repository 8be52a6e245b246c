/*
 * Checks AwkLanguageCore end to end by compiling its generated C with the machine's cc and running
 * it on piped input, then checks its error messages, highlighting rules and manual. Run writes the
 * C into a fresh temporary directory, builds it and runs the program through Execute, and deletes
 * the directory afterwards.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using LanguageCore;

namespace AwkCore.Tests;

public sealed class AwkLanguageCoreTests
{
    private readonly AwkLanguageCore _core = new();

    [Fact]
    public void GeneratedProgramPrintsWhatAwkPrints()
    {
        const string script = """
            BEGIN { print "start"; total = 0 }
            $0 == "skip" { next }
            NR > 1 { print "later", $0 }
            {
                total = total + NR * 2 - 1
                if (NR == 1) print "first" else print "other"
            }
            END { print total, 7 / 2, 010 }
            """;

        // With input "a", "skip", "b": record 1 prints "first" and gives total = 0 + 1*2 - 1 = 1.
        // Record 2 hits next, so no later rule runs for it, but NR still counts it. Record 3
        // prints "later b" and "other" and gives total = 1 + 3*2 - 1 = 6. The literal 010 prints
        // as 10.
        Assert.Equal("start\nfirst\nlater b\nother\n6 3.5 10\n", Run(script, "a\nskip\nb\n"));
    }

    [Fact]
    public void StringsWhoseTextIsASymbolStayStrings()
    {
        // Each literal holds a single punctuation character, and it must print as text rather than
        // be read as a token.
        Assert.Equal(";\n}\n-\n(\n", Run("BEGIN { print \";\"; print \"}\"; print \"-\"; print \"(\" }", string.Empty));
    }

    [Fact]
    public void KeyboardReadCharacterReadsFromTheHostRuntime()
    {
        const string script = """BEGIN { if (KEYBOARD_READ_CHARACTER() == "y") print "yes", keyboard_read_character() }""";

        // Forcing rb_runtime.h in with -include lets the generated call build. With input "yz",
        // the first read matches "y" and the second returns "z".
        Assert.Equal("yes z\n", Run(script, "yz", "-include", Path.Combine(AppContext.BaseDirectory, "rb_runtime.h")));
    }

    [Theory]
    [InlineData("{ print $1 }", "Line 1, column 9: ")]
    [InlineData("{ print \"open }", "Line 1, column 9: ")]
    [InlineData("{ print 1 print 2 }", "Line 1, column 11: ")]
    [InlineData("{ x = next }", "Line 1, column 7: ")]
    public void LexerAndParserErrorsCarryThePosition(string script, string position)
    {
        var error = Assert.Throws<FormatException>(() => _core.GenerateC(script));
        // Only the position prefix is checked, and columns count from 1. In "{ print $1 }" the $
        // is the ninth character.
        Assert.StartsWith(position, error.Message);
    }

    [Theory]
    [InlineData("{ NR = 1 }", "'NR' is read-only.")]
    [InlineData("BEGIN { next }", "'next' is only valid inside a record rule.")]
    [InlineData("{ x = \"text\" }", "AWK variables in this subset hold numeric values only.")]
    [InlineData("{ print $0 + 1 }", "Arithmetic operators require numeric values.")]
    public void GeneratorRefusesWhatTheSubsetCannotHold(string script, string message)
    {
        // The whole message must match exactly, so these refusals carry no position prefix.
        Assert.Equal(message, Assert.Throws<FormatException>(() => _core.GenerateC(script)).Message);
    }

    [Fact]
    public void HighlightingRulesFindEachCategory()
    {
        const string line = "if (x > 12.5) print \"say \\\"hi\\\"\" # done";
        // Single requires exactly one rule per category, and Regex.Match returns only the first
        // match in the line.
        string Find(SyntaxTokenCategory category) =>
            Regex.Match(line, _core.HighlightingRules.Single(rule => rule.Category == category).Pattern).Value;

        Assert.Equal("if", Find(SyntaxTokenCategory.Keyword));
        Assert.Equal("12.5", Find(SyntaxTokenCategory.Number));
        // The string pattern must step over escaped quotes so the match ends at the closing
        // unescaped quote.
        Assert.Equal("\"say \\\"hi\\\"\"", Find(SyntaxTokenCategory.String));
        Assert.Equal("# done", Find(SyntaxTokenCategory.Comment));
    }

    [Fact]
    public void GetManualMarkdownReturnsTheManual()
    {
        Assert.StartsWith("# AWK (record-processing subset)", _core.GetManualMarkdown());
    }

    /// <summary>
    /// Builds the generated C with the machine's cc and runs it on the given input lines.
    /// </summary>
    private string Run(string script, string input, params string[] compilerOptions)
    {
        var directory = Directory.CreateTempSubdirectory("awkcore").FullName;
        try
        {
            var source = Path.Combine(directory, "program.c");
            var program = Path.Combine(directory, "program");
            File.WriteAllText(source, _core.GenerateC(script));
            Execute("cc", [.. compilerOptions, "-o", program, source], string.Empty);
            return Execute(program, [], input);
        }
        finally
        {
            // The recursive delete also runs when the build or the run fails.
            Directory.Delete(directory, true);
        }
    }

    private static string Execute(string fileName, string[] arguments, string input)
    {
        var start = new ProcessStartInfo(fileName, arguments)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var process = Process.Start(start)!;
        process.StandardInput.Write(input);
        // Closing standard input gives the program end of input, so it can finish reading records.
        process.StandardInput.Close();
        // Standard error drains in the background while standard output is read, so neither full
        // pipe blocks the child.
        var errors = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // A nonzero exit fails the test and reports the captured standard error.
        Assert.True(process.ExitCode == 0, $"{fileName} failed: {errors.Result}");
        return output;
    }
}
