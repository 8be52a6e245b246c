/*
 * Node for a Record token; it carries no data at all.
 */
namespace AwkCore.Syntax;

internal sealed record AwkRecord : AwkExpression;
