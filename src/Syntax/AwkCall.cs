/*
 * Function call node: a name plus argument expressions in source order.
 */
namespace AwkCore.Syntax;

internal sealed record AwkCall(
    string Name,
    IReadOnlyList<AwkExpression> Arguments
) : AwkExpression;
