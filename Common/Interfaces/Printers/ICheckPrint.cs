/*
 * Receipt output: ICheckPrint renders a template with its parameters and prints it; IXmlCheckPrint
 * keeps the rendered text instead. A printer that fails raises PrinterException.
 */
using System;
using System.Collections.Generic;
using Interfaces.Device.Printer;
using Interfaces.Printers.Enum;

namespace Interfaces.Printers
{
    public interface ICheckPrint
    {
        void PrintCheck(IEnumerable<IPrinter> printers, string template, IDictionary<string, string> parameters,
            bool cutPaper, bool printLogo, bool feedPaper, bool throwOnError);
    }

    public interface IXmlCheckPrint : ICheckPrint
    {
        string Text { get; }
    }

    public class PrinterException : Exception
    {
        public PrinterException(string message, PrinterState statusCode, Exception inner) : base(message, inner)
        {
            StatusCode = statusCode;
        }

        public PrinterState StatusCode { get; }
    }
}
