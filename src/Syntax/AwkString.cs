/*
 * String literal node that keeps the string token's text as given.
 */
namespace AwkCore.Syntax;

internal sealed record AwkString(string Value) : AwkExpression;
