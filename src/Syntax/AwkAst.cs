/*
 * Immutable records form the syntax tree of an AWK program: BEGIN statements, pattern rules and
 * END statements, with statements and expressions as abstract bases.
 */
using System.Collections.Generic;

namespace AwkCore.Syntax;

internal sealed record AwkProgram(
    IReadOnlyList<AwkStatement> Begin,
    IReadOnlyList<AwkRule> Rules,
    IReadOnlyList<AwkStatement> End);
/// <summary>
/// Pattern is nullable, so a rule may carry statements without any pattern.
/// </summary>
internal sealed record AwkRule(AwkExpression? Pattern, IReadOnlyList<AwkStatement> Statements);
internal abstract record AwkStatement;
internal sealed record AwkPrint(IReadOnlyList<AwkExpression> Values) : AwkStatement;
internal sealed record AwkAssignment(string Name, AwkExpression Value) : AwkStatement;
internal sealed record AwkIf(AwkExpression Condition, AwkStatement Then, AwkStatement? Else) : AwkStatement;
internal sealed record AwkNext() : AwkStatement;
internal sealed record AwkBlock(IReadOnlyList<AwkStatement> Statements) : AwkStatement;
internal abstract record AwkExpression;
