/*
 * The coin acceptor on a COM port. It inhibits, refusing coins, while no payment takes them.
 */
using System;

namespace Interfaces.Device.CoinAcceptor
{
    public interface ICoinAcceptor : IDevice, IDisposable
    {
        bool IsInhibiting { get; }
        bool Open(byte comPort);
        bool Ping();
    }
}
