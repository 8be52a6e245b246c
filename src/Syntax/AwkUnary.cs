/*
 * Prefix operator node; the parser builds it only for "!" or "-".
 */
namespace AwkCore.Syntax;

internal sealed record AwkUnary(string Operator, AwkExpression Operand) : AwkExpression;
