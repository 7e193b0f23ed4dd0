/*
 * The terminal server's payments service contract: one session, disposed after use. A refused
 * call throws StatusCodeException.
 */
using System;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.NonCashPayments;

namespace Garvifen.TerminalServer.PaymentsService
{
    public interface IPaymentsService : IDisposable
    {
        /// <summary>Takes one payment archived by Payment.ArchiveObject.</summary>
        void DeliveryPaymentZip(byte[] paymentZip);

        void CloseCassette(Cassette cassette);

        StartNcpResult StartNcp(InStartNcpArgs args);

        ConfirmNcpResult ConfirmNcp(InConfirmNcpArgs args);
    }
}
