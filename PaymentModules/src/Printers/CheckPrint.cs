/*
 * Receipt output. CheckPrint renders a template, replacing each {name} with its parameter, and
 * prints it on every printer: logo first when asked, blank lines fed after the text and the paper
 * cut when asked. A printer that fails raises PrinterException when throwOnError is set, and is
 * only logged otherwise. XmlCheckPrint keeps the rendered text instead of printing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces.Device.Printer;
using Interfaces.Printers;
using log4net;

namespace PaymentModules.Printers
{
    internal class CheckPrint : ICheckPrint
    {
        private static readonly ILog Logger = LogManager.GetLogger("CheckPrint");

        public static string Render(string template, IDictionary<string, string> parameters)
        {
            return parameters.Aggregate(template, (text, p) => text.Replace("{" + p.Key + "}", p.Value));
        }

        public void PrintCheck(IEnumerable<IPrinter> printers, string template, IDictionary<string, string> parameters,
            bool cutPaper, bool printLogo, bool feedPaper, bool throwOnError)
        {
            var text = Render(template, parameters);
            foreach (var printer in printers)
            {
                try
                {
                    if (printLogo)
                        printer.PrintLogo();
                    printer.Print(feedPaper ? text + "\n\n\n" : text);
                    if (cutPaper)
                        printer.Cut();
                }
                catch (Exception ex)
                {
                    var message = $"Ошибка печати на принтере {printer.Name}: {ex.Message}";
                    if (throwOnError)
                        throw new PrinterException(message, printer.State, ex);
                    Logger.Error(message);
                }
            }
        }
    }

    internal class XmlCheckPrint : IXmlCheckPrint
    {
        public string Text { get; private set; }

        public void PrintCheck(IEnumerable<IPrinter> printers, string template, IDictionary<string, string> parameters,
            bool cutPaper, bool printLogo, bool feedPaper, bool throwOnError)
        {
            Text = CheckPrint.Render(template, parameters);
        }
    }
}
