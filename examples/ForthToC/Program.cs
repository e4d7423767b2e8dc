/*
 * Compiles the Forth file named by the first argument to C on standard output, or reports a lexing
 * or syntax error on standard error as line:column and exits with 1.
 */
using ForthCore.CodeGen;
using ForthCore.Lexing;
using ForthCore.Parsing;
using ForthCore.Syntax;

string source = File.ReadAllText(args[0]);
try
{
    Console.Write(new CEmitter().Emit(new Parser().Parse(source)));
}
catch (ForthLexException e)
{
    Console.Error.WriteLine($"{e.Line}:{e.Column}: {e.Message}");
    return 1;
}
catch (ForthSyntaxException e)
{
    Console.Error.WriteLine($"{e.Line}:{e.Column}: {e.Message}");
    return 1;
}
return 0;
