/*
 * Stand-in for a receipt printer, a device not rebuilt here: it prints to the console from a paper
 * roll of a given number of lines, and a text longer than the paper left fails and empties it.
 */
using System;
using System.IO;
using Interfaces.Device.Printer;
using Interfaces.Printers.Enum;

namespace Stubs
{
    public class PrinterStub : IPrinter
    {
        private int _paperLines;

        public PrinterStub(string name, int paperLines = 10000)
        {
            Name = name;
            _paperLines = paperLines;
        }

        public string Name { get; }
        public PrinterState State => _paperLines > 0 ? PrinterState.Ready : PrinterState.NoPaper;

        public void PrintLogo() => Print("[логотип]");

        public void Print(string text)
        {
            var lines = text.Split('\n').Length;
            if (lines > _paperLines)
            {
                _paperLines = 0;
                throw new IOException("Закончилась бумага");
            }
            _paperLines -= lines;
            Console.WriteLine(text);
        }

        public void Cut() => Console.WriteLine($"-------- {Name}: отрез --------");
    }
}
