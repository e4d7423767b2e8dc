namespace ForthCore.Lexing
{
    /// <summary>
    /// Token classification with three members; default underlying values are Number=0, Word=1,
    /// End=2.
    /// </summary>
    public enum ForthTokenKind
    {
        Number,
        Word,
        End
    }
}
