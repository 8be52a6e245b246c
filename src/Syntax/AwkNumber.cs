/*
 * Numeric literal node that keeps the token text without any conversion.
 */
namespace AwkCore.Syntax;

internal sealed record AwkNumber(string Value) : AwkExpression;
