/*
 * States of a receipt printer.
 */
namespace Interfaces.Printers.Enum
{
    public enum PrinterState
    {
        Ready,
        NoPaper,
        NotFound
    }
}
