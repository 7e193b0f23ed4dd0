/*
 * The e-ticket card reader, a network device found without a port.
 */
using System;

namespace Interfaces.Device.Readers.ETicket
{
    public interface IETicketCardReader : IDevice, IDisposable
    {
        bool Open(string url, int timeout, string serviceProviderToken);
    }
}
