/*
 * Turns Forth source text into a flat list of tokens and tracks a 1-based line and column for each
 * one. Backslash line comments and nested parenthesized comments are skipped. Every other run of
 * non-space characters becomes a token, marked either as a 64-bit integer literal or as an
 * upper-cased word. The list always ends with an End token.
 */
using System.Globalization;

namespace ForthCore.Lexing;

/// <summary>
/// Line and Column give the position of the token's first character; for End they give the position
/// just past the input.
/// </summary>
public readonly record struct ForthToken(
    ForthTokenKind Kind, string Text, int Line, int Column);

public sealed class ForthLexException : Exception
{
    public ForthLexException(string message, int line, int column)
        : base(message)
    {
        Line = line;
        Column = column;
    }

    public int Line { get; }
    public int Column { get; }
}

public static class Lexer
{
    public static IReadOnlyList<ForthToken> Tokenize(string source)
    {
        var tokens = new List<ForthToken>();
        int line = 1, column = 1, i = 0;
        while (i < source.Length)
        {
            char c = source[i];
            // CR, LF and the CRLF pair each count as a single line break, so files with mixed line
            // endings still get consistent line numbers.
            if (c == '\r' || c == '\n')
            {
                i++;
                if (c == '\r' && i < source.Length && source[i] == '\n') i++;
                line++; column = 1;
                continue;
            }
            if (char.IsWhiteSpace(c)) { i++; column++; continue; }
            // Skips to the line break without consuming it, so the next pass of the loop advances
            // the line count.
            if (c == '\\')
            {
                while (i < source.Length && source[i] != '\r' && source[i] != '\n') i++;
                continue;
            }
            if (c == ')')
                throw new ForthLexException("Unexpected closing comment delimiter",
                    line, column);
            if (c == '(')
            {
                int l0 = line, c0 = column;
                i++; column++;
                // Parentheses nest. In ( a ( b ) c ) the inner ')' only drops depth to 1, so the
                // comment ends at the last ')'. Line breaks inside the comment are counted, so
                // positions after it stay correct.
                int depth = 1;
                while (i < source.Length && depth > 0)
                {
                    if (source[i] == '(') depth++;
                    else if (source[i] == ')') depth--;
                    if (source[i] == '\r' || source[i] == '\n')
                    {
                        if (source[i] == '\r' && i + 1 < source.Length
                            && source[i + 1] == '\n') i++;
                        line++; column = 1; i++;
                    }
                    else { i++; column++; }
                }
                if (depth > 0)
                    throw new ForthLexException("Unterminated comment", l0, c0);
                continue;
            }
            int col0 = column;
            int start = i;
            // A token also ends at a backslash, '(' or ')', so abc(x) yields the word ABC followed
            // by a comment.
            while (i < source.Length && !char.IsWhiteSpace(source[i])
                   && source[i] != '\\' && source[i] != '(' && source[i] != ')')
            { i++; column++; }
            string text = source[start..i];
            // NumberStyles.Integer accepts a leading sign, so -5 is a Number. Digits outside the
            // long range fail to parse and become a Word. Only words are upper-cased, which makes
            // word matching case-insensitive.
            if (long.TryParse(text, NumberStyles.Integer,
                              CultureInfo.InvariantCulture, out _))
                tokens.Add(new ForthToken(ForthTokenKind.Number, text, line, col0));
            else
                tokens.Add(new ForthToken(ForthTokenKind.Word,
                                          text.ToUpperInvariant(), line, col0));
        }
        // Because End is always appended, the parser can peek at the current token without
        // checking the list length.
        tokens.Add(new ForthToken(ForthTokenKind.End, "", line, column));
        return tokens;
    }
}
