/*
 * Stand-in for the terminal server, which is not rebuilt here: an in-process server state behind
 * IConnectionManager, handing out a new session each time. It unpacks and keeps the payments it
 * takes, refusing one it already holds, and closes cassettes, refusing one closed before. It starts
 * a non-cash payment of a positive amount with a new id and an SMS code that it prints, and
 * confirms it only with that code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Garvifen.TerminalServer.PaymentsService;
using Interfaces;

namespace Stubs
{
    public class TerminalServerStub : IConnectionManager
    {
        public List<Payment> Payments { get; } = new List<Payment>();
        public List<Cassette> ClosedCassettes { get; } = new List<Cassette>();
        private readonly Dictionary<long, string> _ncpCodes = new Dictionary<long, string>();

        public IPaymentsService PaymentsService => new Session(this);

        private class Session : IPaymentsService
        {
            private TerminalServerStub _server;

            public Session(TerminalServerStub server)
            {
                _server = server;
            }

            private TerminalServerStub Server => _server ?? throw new ObjectDisposedException("PaymentsService");

            public void DeliveryPaymentZip(byte[] paymentZip)
            {
                var payment = Archiver.ExtractPayment(paymentZip);
                lock (Server)
                {
                    if (Server.Payments.Any(p => p.PayID == payment.PayID))
                        throw new StatusCodeException(409, $"Платеж #{payment.PayID} уже принят");
                    Server.Payments.Add(payment);
                }
            }

            public void CloseCassette(Cassette cassette)
            {
                lock (Server)
                {
                    if (Server.ClosedCassettes.Any(c => c.Id == cassette.Id))
                        throw new StatusCodeException(409, $"Кассета №{cassette.Id} уже закрыта");
                    Server.ClosedCassettes.Add(cassette);
                }
            }

            public StartNcpResult StartNcp(InStartNcpArgs args)
            {
                if (args.PayAmount <= 0)
                    return new StartNcpResult { ClientDisplayMessage = "Неверная сумма платежа" };
                lock (Server)
                {
                    var ncpId = Server._ncpCodes.Count + 1L;
                    Server._ncpCodes[ncpId] = Random.Shared.Next(1000, 10000).ToString();
                    Console.WriteLine($"Сервер: SMS-код платежа №{ncpId}: {Server._ncpCodes[ncpId]}");
                    return new StartNcpResult { Result = true, NcpId = ncpId, PaymentMethod = args.PayMethodId };
                }
            }

            public ConfirmNcpResult ConfirmNcp(InConfirmNcpArgs args)
            {
                lock (Server)
                {
                    if (!Server._ncpCodes.TryGetValue(args.NcpId, out var code))
                        throw new StatusCodeException(404, $"Платеж №{args.NcpId} не найден");
                    return code == args.SmsCode
                        ? new ConfirmNcpResult { Result = true }
                        : new ConfirmNcpResult { ClientDisplayMessage = "Неверный код подтверждения" };
                }
            }

            public void Dispose()
            {
                _server = null;
            }
        }
    }
}
