using System;
using System.Collections.Generic;

namespace ForthCore.Syntax;

public sealed record OperationInstruction(
        string Name, int Line, int Column)
    : ForthInstruction(Line, Column);

public sealed record PrintInstruction(
        bool NewLine, int Line, int Column)
    : ForthInstruction(Line, Column);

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
    public int Line { get; }
    public int Column { get; }
}
