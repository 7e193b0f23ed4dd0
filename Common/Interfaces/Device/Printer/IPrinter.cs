/*
 * The receipt printer device. Print and Cut throw when the printer fails.
 */
using Interfaces.Printers.Enum;

namespace Interfaces.Device.Printer
{
    public interface IPrinter
    {
        string Name { get; }
        PrinterState State { get; }
        void PrintLogo();
        void Print(string text);
        void Cut();
    }
}
