using System;

namespace DosPrintingNet.Example
{
    /// <summary>
    /// Prints a text file to a named printer: Example.exe printer file [copies] [document name]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe printer file [copies] [document name]");
                return 2;
            }
            var printer = new CPrinter();
            if (args.Length > 2)
                printer.Copies = short.Parse(args[2]);
            if (args.Length > 3)
                printer.DocName = args[3];
            printer.Print(System.IO.File.ReadAllText(args[1], System.Text.Encoding.Default), args[0]);
            return 0;
        }
    }
}
