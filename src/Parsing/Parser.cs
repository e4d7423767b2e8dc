/*
 * Builds a ForthProgram by tokenizing the source and walking the tokens by recursive descent with
 * a single cursor. Top-level input splits into colon definitions, 'number CONSTANT name'
 * declarations, and runs of loose instructions, each run wrapped as a word named @BODY. ParseOne
 * recurses into IF and BEGIN blocks, so nested control structures consume their own closing words.
 * Errors raise ForthSyntaxException carrying the position of the offending token or the opening
 * one.
 */
using System.Globalization;
using ForthCore.Lexing;
using ForthCore.Syntax;

namespace ForthCore.Parsing;

public sealed class Parser
{
    /// <summary>
    /// The token list and cursor are shared by all parse methods. Parse replaces both, so one
    /// instance can parse several sources one after another.
    /// </summary>
    private IReadOnlyList<ForthToken> tokens = Array.Empty<ForthToken>();
    private int position;

    public ForthProgram Parse(string s)
    {
        tokens = Lexer.Tokenize(s);
        position = 0;
        var items = new List<ForthItem>();
        // The loop stops at the End token that Tokenize always appends.
        while (Peek().Kind != ForthTokenKind.End)
        {
            if (Peek().Text == ":")
                items.Add(ParseWord());
            else if (Peek().Kind == ForthTokenKind.Number
                     && PeekNext().Text == "CONSTANT")
            {
                // Two-token lookahead tells a constant declaration apart from a number pushed by
                // loose code. The keyword matches in any case because the lexer upper-cases words.
                var number = Take();   // 42
                Take();                // CONSTANT
                var nameTok = Take();  // NAME
                // If the input ends right after CONSTANT, this token is End and fails the check,
                // so the cursor never moves past End.
                if (nameTok.Kind != ForthTokenKind.Word)
                    throw new ForthSyntaxException(
                        "CONSTANT name must be a word",
                        nameTok.Line, nameTok.Column);
                items.Add(new ConstantItem(
                    nameTok.Text,
                    long.Parse(number.Text, CultureInfo.InvariantCulture),
                    number.Line, number.Column));
            }
            else
            {
                // Collects loose instructions until the next top-level item begins. For 1 . : SQ
                // DUP * ; 2 . this yields @BODY, SQ, then a second @BODY. A stray ';' here reaches
                // ParseOne and is reported as unexpected.
                var script = new List<ForthInstruction>();
                while (Peek().Kind != ForthTokenKind.End
                       && Peek().Text != ":"
                       && !(Peek().Kind == ForthTokenKind.Number
                            && PeekNext().Text == "CONSTANT"))
                    script.AddRange(ParseOne());
                // The @BODY item takes the position of the token that stopped the run, which is
                // either the next item or End.
                items.Add(new WordItem("@BODY", script, Peek().Line, Peek().Column));
            }
        }
        return new ForthProgram(items);
    }

    private ForthToken Peek() => tokens[position];
    /// <summary>
    /// Returns the trailing End token instead of reading past the list when the cursor is on the
    /// last token.
    /// </summary>
    private ForthToken PeekNext() =>
        position + 1 < tokens.Count ? tokens[position + 1] : tokens[tokens.Count - 1];
    private ForthToken Take() => tokens[position++];

    /// <summary>
    /// Expects the cursor on ':'. Inside a body CONSTANT gets no special handling, so 5 CONSTANT X
    /// there parses as a push followed by two operations.
    /// </summary>
    private WordItem ParseWord()
    {
        var colon = Take();
        var name = Take();
        if (name.Kind != ForthTokenKind.Word)
            throw new ForthSyntaxException(
                "A word name is required after ':'", name.Line, name.Column);
        var body = new List<ForthInstruction>();
        while (Peek().Kind != ForthTokenKind.End && Peek().Text != ";")
            body.AddRange(ParseOne());
        // Input ran out without a ';', so the error points at the ':' that opened the definition.
        if (Peek().Text != ";")
            throw new ForthSyntaxException(
                $"Word '{name.Text}' has no ';'", colon.Line, colon.Column);
        Take();
        return new WordItem(name.Text, body, name.Line, name.Column);
    }

    /// <summary>
    /// Returns a one-element list so callers can AddRange it into whichever body they are building.
    /// </summary>
    private IReadOnlyList<ForthInstruction> ParseOne()
    {
        var token = Take();
        if (token.Kind == ForthTokenKind.Number)
        {
            // The lexer classified this token with the same style and culture, so parsing succeeds
            // here.
            long.TryParse(token.Text, NumberStyles.Integer,
                          CultureInfo.InvariantCulture, out long v);
            return [new PushInstruction(v, token.Line, token.Column)];
        }
        switch (token.Text)
        {
            case "IF": return [ParseIf(token)];
            case "BEGIN": return [ParseUntil(token)];
            case ".": return [new PrintInstruction(false, token.Line, token.Column)];
            case "CR": return [new PrintInstruction(true, token.Line, token.Column)];
            // Closing words reach this point only when no enclosing construct is waiting for them,
            // because ParseIf, ParseUntil and ParseWord stop before their own closers.
            case "ELSE" or "THEN" or "UNTIL" or ";":
                throw new ForthSyntaxException($"Unexpected '{token.Text}'",
                    token.Line, token.Column);
            // Any other word, including user-defined names, becomes an operation carrying its
            // upper-cased name.
            default: return [new OperationInstruction(token.Text, token.Line, token.Column)];
        }
    }

    /// <summary>
    /// A nested IF is parsed by the recursive ParseOne call and consumes its own THEN, so this loop
    /// only sees its own ELSE or THEN.
    /// </summary>
    private IfInstruction ParseIf(ForthToken ifTok)
    {
        var then = new List<ForthInstruction>();
        while (Peek().Text != "ELSE" && Peek().Text != "THEN" && Peek().Kind != ForthTokenKind.End)
            then.AddRange(ParseOne());
        var elsePart = new List<ForthInstruction>();
        if (Peek().Text == "ELSE")
        {
            Take();
            while (Peek().Text != "THEN" && Peek().Kind != ForthTokenKind.End)
                elsePart.AddRange(ParseOne());
        }
        // The error for a missing THEN points at the IF token.
        if (Peek().Text != "THEN")
            throw new ForthSyntaxException("IF has no THEN",
                ifTok.Line, ifTok.Column);
        Take();
        return new IfInstruction(then, elsePart, ifTok.Line, ifTok.Column);
    }

    /// <summary>
    /// Works like ParseIf without an else branch. An ELSE or ';' inside the body is rejected by
    /// ParseOne.
    /// </summary>
    private UntilInstruction ParseUntil(ForthToken begin)
    {
        var body = new List<ForthInstruction>();
        while (Peek().Text != "UNTIL" && Peek().Kind != ForthTokenKind.End)
            body.AddRange(ParseOne());
        if (Peek().Text != "UNTIL")
            throw new ForthSyntaxException("BEGIN has no UNTIL",
                begin.Line, begin.Column);
        Take();
        return new UntilInstruction(body, begin.Line, begin.Column);
    }
}
