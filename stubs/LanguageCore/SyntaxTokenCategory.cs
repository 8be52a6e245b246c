// Stand-in for the host application's contract: the categories the host's editor colours.
namespace LanguageCore;

public enum SyntaxTokenCategory { Keyword, Number, String, Comment }
