// Stand-in for the host application's contract: the interface a language core implements so the
// host can load it. Only the members AwkLanguageCore implements are here.
namespace LanguageCore;

/// <summary>
/// What the host asks of a language core: its names, its editor support, its C output and its
/// manual.
/// </summary>
public interface ILanguageCore
{
    string Id { get; }
    string Name { get; }
    IReadOnlyList<string> SourceExtensions { get; }
    IReadOnlyList<string> CompletionWords { get; }
    IReadOnlyList<SyntaxHighlightingRule> HighlightingRules { get; }
    string GenerateC(string source);
    string GetManualMarkdown();
}
