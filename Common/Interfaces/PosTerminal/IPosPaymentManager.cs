/*
 * A card payment on the POS terminal: open, purchase, confirm or abort; the terminal's states
 * come as PaymentStateChanged events.
 */
using System;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;

namespace Interfaces.PosTerminal
{
    public interface IPosPaymentManager : IDisposable
    {
        event EventHandler<PaymentStateEventArgs> PaymentStateChanged;
        void Open();
        /// <summary>The amount in hundredths.</summary>
        PaymentOperationResult Purchase(uint amount);
        PaymentOperationResult Confirm(PaymentInfo data);
        void Abort();
    }
}
