/*
 * A parsed Forth program is an ordered list of items, each with its source line and column:
 * constants with 64-bit values, or words with instruction bodies.
 */
using System.Collections.Generic;

namespace ForthCore.Syntax;

public sealed record ForthProgram(IReadOnlyList<ForthItem> Items);

public abstract record ForthItem(int Line, int Column);

public sealed record ConstantItem(
        string Name, long Value, int Line, int Column)
    : ForthItem(Line, Column);

public sealed record WordItem(
        string Name, IReadOnlyList<ForthInstruction> Body, int Line, int Column)
    : ForthItem(Line, Column);
