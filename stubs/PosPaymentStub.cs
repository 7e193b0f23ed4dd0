/*
 * Stand-in for the POS terminal's payment protocol, a device not rebuilt here. A purchase passes
 * through the terminal's states; it is approved when the amount is within the card's balance,
 * declined with response code 51 otherwise, and the confirmation takes the amount off the balance.
 */
using System;
using Interfaces.PosTerminal;
using Interfaces.PosTerminal.Enums;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;

namespace Stubs
{
    public class PosPaymentStub : IPosPaymentManager
    {
        private static int _operations;
        private static long _balance = 1_000_000;

        public event EventHandler<PaymentStateEventArgs> PaymentStateChanged;

        public void Open() => Raise(PosOperationStatus.Idle);

        public PaymentOperationResult Purchase(uint amount)
        {
            Raise(PosOperationStatus.WaitingCard);
            Raise(PosOperationStatus.PinEntry);
            Raise(PosOperationStatus.Authorizing);
            var approved = amount <= _balance;
            Raise(PosOperationStatus.CardRemoved);
            return approved
                ? new PaymentOperationResult { Result = true, Data = new PaymentInfo { Amount = amount, Rrn = $"{++_operations:D12}", AuthCode = $"{amount % 1000000:D6}", CardNumber = "****1234" } }
                : new PaymentOperationResult { ResponseCodeUid = 51, Data = new PaymentInfo { Amount = amount, ErrorDescription = "Недостаточно средств" } };
        }

        public PaymentOperationResult Confirm(PaymentInfo data)
        {
            _balance -= data.Amount;
            return new PaymentOperationResult { Result = true, Data = data };
        }

        public void Abort()
        {
            Raise(PosOperationStatus.Aborting);
            Raise(PosOperationStatus.Idle);
        }

        public void Dispose() => PaymentStateChanged = null;

        private void Raise(PosOperationStatus status) => PaymentStateChanged?.Invoke(this, new PaymentStateEventArgs { OperationStatus = status });
    }
}
