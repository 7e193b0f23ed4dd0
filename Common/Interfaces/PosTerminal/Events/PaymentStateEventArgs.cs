/*
 * A change of the POS terminal's operation state.
 */
using System;
using Interfaces.PosTerminal.Enums;

namespace Interfaces.PosTerminal.Events
{
    public class PaymentStateEventArgs : EventArgs
    {
        public PosOperationStatus OperationStatus { get; set; }
    }
}
