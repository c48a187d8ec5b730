// The program's start: plays the part the engine plays for the game's scripts.
using System;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Program start: the engine stand-in is not in place yet.");
            return 0;
        }
    }
}
