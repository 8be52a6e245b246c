/*
 * Adapts a bounded AWK subset to the ILanguageCore contract by supplying its identity, file
 * extension, completion words and regex highlighting rules. GenerateC turns source into C text by
 * running the lexer, the parser and the C generator in that order. GetManualMarkdown returns the
 * manual embedded as a UTF-8 resource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using AwkCore.CodeGen;
using AwkCore.Lexing;
using AwkCore.Parsing;
using LanguageCore;

namespace AwkCore;

/// <summary>AWK record-processing language core.</summary>
public sealed class AwkLanguageCore : ILanguageCore
{
    public string Id => "awk-bounded";
    public string Name => "AWK (record-processing subset)";
    public IReadOnlyList<string> SourceExtensions => [".awk"];

    /// <summary>
    /// The completion list includes "$0", which no highlighting rule matches.
    /// </summary>
    private static readonly string[] Words =
    [
        "BEGIN", "END", "print", "if", "else", "next", "$0"
    ];

    private static readonly SyntaxHighlightingRule[] Rules =
    [
        new(@"\b(BEGIN|END|if|else|next|print)\b", SyntaxTokenCategory.Keyword),
        new(@"\b[0-9]+(\.[0-9]*)?([eE][+-]?[0-9]+)?\b", SyntaxTokenCategory.Number),
        new(@"""(?:\\.|[^""\\])*""", SyntaxTokenCategory.String),
        new(@"#.*$", SyntaxTokenCategory.Comment),
    ];

    public IReadOnlyList<string> CompletionWords => Words;
    public IReadOnlyList<SyntaxHighlightingRule> HighlightingRules => Rules;

    public string GenerateC(string source)
    {
        // A null source fails here, before any lexing starts.
        ArgumentNullException.ThrowIfNull(source);
        var lexer = new AwkLexer(source);
        var parser = new AwkParser(lexer.Lex());
        var program = parser.Parse();
        // Each stage consumes only the previous stage's output: the token list feeds the parser,
        // and the parsed program feeds the generator.
        return new AwkCGenerator().Generate(program);
    }

    public string GetManualMarkdown()
    {
        using Stream stream = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream("AwkCore.Manual.md")
            ?? throw new InvalidOperationException("The AWK language manual resource is missing.");
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return reader.ReadToEnd();
    }
}
