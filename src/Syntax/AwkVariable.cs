/*
 * Variable reference by name; the parser never creates one from a keyword.
 */
namespace AwkCore.Syntax;

internal sealed record AwkVariable(string Name) : AwkExpression;
