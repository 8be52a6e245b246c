/*
 * Binary expression node holding operator text and both operand subtrees.
 */
namespace AwkCore.Syntax;

internal sealed record AwkBinary(
    AwkExpression Left,
    string Operator,
    AwkExpression Right
) : AwkExpression;
