/*
 * Hands out a session with the terminal server; each read of PaymentsService opens a new one,
 * which the caller disposes.
 */
using Garvifen.TerminalServer.PaymentsService;

namespace Interfaces
{
    public interface IConnectionManager
    {
        IPaymentsService PaymentsService { get; }
    }
}
