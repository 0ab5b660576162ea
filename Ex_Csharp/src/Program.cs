/*
 * Checks for exactly one command-line argument, the analysis file name, and hands it to
 * Example.Extract; any other count prints usage instead.
 */
using System;

namespace Ex_Csharp
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length != 1)
                Usage();
            else
            {
                Example example = new Example();
                example.Extract(args[0]);
            }
        }

        static void Usage()
        {
            Console.WriteLine("Usage: programname.exe filename");
        }
    }
}
