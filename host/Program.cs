using System;

/// <summary>
/// The start: builds the named scene in code and runs the engine loop on typed commands.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Console.Error.WriteLine("usage: host <splash|main|gym> [--data DIR]");
        return 1;
    }
}
