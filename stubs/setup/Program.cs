// Stand-in for the real setup program that the launcher unpacks and starts: it prints the
// folder it runs from, then each argument it was given, one a line.
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine(Path.GetDirectoryName(typeof(Program).Assembly.Location));
        foreach (String arg in args)
            Console.WriteLine(arg);
    }
}
