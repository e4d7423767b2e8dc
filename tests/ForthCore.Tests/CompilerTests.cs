/*
 * Tests the Forth-to-C compiler end to end. Source text is parsed, emitted as C, built with the
 * system C compiler and run, and its exit code, standard output and standard error are checked.
 * Other tests only compile, to check the source positions and messages of lexer and parser
 * exceptions, or to look for a marker string in the emitted C.
 */
using System.Diagnostics;
using ForthCore.CodeGen;
using ForthCore.Lexing;
using ForthCore.Parsing;
using ForthCore.Syntax;

namespace ForthCore.Tests;

public sealed class CompilerTests
{
    private static string Compile(string source) =>
        new CEmitter().Emit(new Parser().Parse(source));

    /// <summary>
    /// Each call works in its own temporary directory, which the finally block deletes with its
    /// contents even when the build assertion fails. A C compiler must be reachable as cc on the
    /// PATH.
    /// </summary>
    private static (int ExitCode, string Output, string Error) BuildAndRun(string source)
    {
        string dir = Directory.CreateTempSubdirectory("forthcore").FullName;
        try
        {
            string c = Path.Combine(dir, "out.c"), exe = Path.Combine(dir, "out");
            File.WriteAllText(c, Compile(source));
            var build = Run("cc", c, "-o", exe);
            // On a failed build the compiler's standard error becomes the assertion message.
            Assert.True(build.ExitCode == 0, build.Error);
            return Run(exe);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    private static (int ExitCode, string Output, string Error) Run(string file, params string[] args)
    {
        var info = new ProcessStartInfo(file, args)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using var process = Process.Start(info)!;
        // Standard error is read asynchronously while standard output is read to the end, so
        // neither pipe can fill up and block the child process.
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error.Result);
    }

    [Fact]
    public void CompiledProgramPrintsWhatTheSourceComputes()
    {
        var run = BuildAndRun("""
            10 CONSTANT TEN
            : SQUARE ( n -- n*n ) DUP * ;
            : COUNTDOWN BEGIN DUP . 1 - DUP 0 = UNTIL DROP ;
            3 SQUARE . TEN SQUARE . CR \ squares
            5 COUNTDOWN CR
            7 2 MOD . 2 3 > IF 100 ELSE 200 THEN . 1 2 SWAP . . -5 . CR
            1234567890123 . 9 4 OVER - . . 7 3 / . 2 2 = . 1 2 < . CR
            """);

        Assert.Equal(0, run.ExitCode);
        // The Forth word . prints a number and then a space, and CR prints a newline. In 9 4 OVER
        // -, the stack 9 4 9 gives 4-9 = -5, so the output is "-5 9". True comparisons print as 1.
        Assert.Equal("9 100 \n5 4 3 2 1 \n1 200 1 2 -5 \n1234567890123 -5 9 2 1 1 \n", run.Output);
    }

    [Fact]
    public void CompiledProgramStopsOnRuntimeErrors()
    {
        // These programs get past the compile-time checks, so the emitted C itself must detect
        // each error. For example, BEGIN 1 0 UNTIL pushes 1 on every pass until the stack
        // overflows.
        var cases = new[]
        {
            ("1 0 / .", "Forth division by zero"),
            ("1 0 MOD .", "Forth modulo by zero"),
            ("BEGIN 1 0 UNTIL", "Forth stack overflow"),
            ("1 BEGIN DROP 0 UNTIL", "Forth stack underflow")
        };
        foreach (var (source, message) in cases)
        {
            var run = BuildAndRun(source);
            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains(message, run.Error);
        }
    }

    [Fact]
    public void BadSourceIsRejectedWithLineAndColumn()
    {
        var lex = Assert.Throws<ForthLexException>(() => Compile("1 .\n  ( open"));
        Assert.Equal((2, 3), (lex.Line, lex.Column));
        var stray = Assert.Throws<ForthLexException>(() => Compile("1 )"));
        Assert.Equal((1, 3), (stray.Line, stray.Column));

        // Errors point at the offending token: the IF with no THEN, the BEGIN or colon that is
        // never closed, or the use of D whose body underflows. The message for D names the DUP
        // inside it.
        var cases = new[]
        {
            ("1\n 1 IF 2 .", 2, 4, "IF has no THEN"),
            ("BEGIN 1", 1, 1, "BEGIN has no UNTIL"),
            (": W 1 .", 1, 1, "has no ';'"),
            ("1 THEN", 1, 3, "Unexpected 'THEN'"),
            ("DROP", 1, 1, "Stack underflow"),
            ("1 FOO", 1, 3, "Unsupported Forth word 'FOO'"),
            (": R R ; R", 1, 5, "Recursive word 'R'"),
            ("1 IF 2 THEN", 1, 3, "IF branches leave different stack depths"),
            (": D DUP ; D .", 1, 5, "Stack underflow: 'DUP'")
        };
        foreach (var (source, line, column, message) in cases)
        {
            var error = Assert.Throws<ForthSyntaxException>(() => Compile(source));
            Assert.Equal((line, column), (error.Line, error.Column));
            Assert.Contains(message, error.Message);
        }
    }

    [Fact]
    public void SourceThatRunsNothingIsMarkedWithTheWarning()
    {
        // The marker appears only when the source defines words but runs nothing at the top level.
        Assert.Contains("KATJE_WARNING", Compile(": SQUARE DUP * ;"));
        Assert.DoesNotContain("KATJE_WARNING", Compile(": SQUARE DUP * ; 2 SQUARE ."));
    }
}
