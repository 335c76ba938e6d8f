// Stand-in for the game GALLAVO.exe, a host program that is not rebuilt here: it only says that it was started.
using System;

class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("GALLAVO started in " + AppDomain.CurrentDomain.BaseDirectory + " with arguments: " + string.Join(" ", args));
    }
}
