// Stand-in for the host application's contract: the highlighting rule a language core gives the
// host's editor.
namespace LanguageCore;

/// <summary>
/// A regular expression whose matches the editor colours as the given category.
/// </summary>
public sealed record SyntaxHighlightingRule(string Pattern, SyntaxTokenCategory Category);
