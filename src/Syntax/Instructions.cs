/*
 * Defines the immutable syntax tree the parser produces. Each instruction carries the line and
 * column of its source token, and IF and BEGIN...UNTIL blocks hold their nested instruction lists.
 */
using System;
using System.Collections.Generic;

namespace ForthCore.Syntax;

public abstract record ForthInstruction(int Line, int Column);

public sealed record PushInstruction(
        long Value, int Line, int Column)
    : ForthInstruction(Line, Column);

public sealed record OperationInstruction(
        string Name, int Line, int Column)
    : ForthInstruction(Line, Column);

/// <summary>
/// The parser sets NewLine to true for CR and false for '.'.
/// </summary>
public sealed record PrintInstruction(
        bool NewLine, int Line, int Column)
    : ForthInstruction(Line, Column);

/// <summary>
/// ElsePart is an empty list, not null, when the source has no ELSE.
/// </summary>
public sealed record IfInstruction(
        IReadOnlyList<ForthInstruction> ThenPart,
        IReadOnlyList<ForthInstruction> ElsePart,
        int Line, int Column)
    : ForthInstruction(Line, Column);

public sealed record UntilInstruction(
        IReadOnlyList<ForthInstruction> Body, int Line, int Column)
    : ForthInstruction(Line, Column);

public sealed class ForthSyntaxException : Exception
{
    public ForthSyntaxException(string message, int line, int column)
        : base(message)
    {
        Line = line;
        Column = column;
    }

    public int Line { get; }
    public int Column { get; }
}
