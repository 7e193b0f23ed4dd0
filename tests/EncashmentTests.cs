/*
 * Cash collection, remote collection and the receipt through the registered EncashmentManager, then
 * the rules they rest on.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Garvifen.BusinessObjects.PR;
using Interfaces.CashValidator.Enums;
using Interfaces.DB;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using PaymentModules.Encashment.Factory;
using Utilities;
using Xunit;

namespace Tests
{
    public class EncashmentTests : KioskTestBase
    {
        /// <summary>
        /// Both properties resolve from the registry on every access, so each test gets the
        /// instances built by the base constructor for that test.
        /// </summary>
        private static IEncashmentManager Encashment => DependencyManager.Resolve<IEncashmentManager>();
        private static IDBPaymentContext Db => DependencyManager.Resolve<IDBPaymentContext>();

        /// <summary>
        /// Swaps Console.Out so the tests can read the receipts from what it captures. The finally
        /// block puts the old writer back even when an assertion inside the action throws, so later
        /// tests still write to the real console.
        /// </summary>
        private static string CaptureConsole(Action action)
        {
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            try { action(); } finally { Console.SetOut(previous); }
            return output.ToString();
        }

        [Fact]
        public void PerformEncash_SendsPaymentsAndCassette_ClosesItAndPrintsCopies()
        {
            AddPrinter();
            // The bills are 1000 × 3 + 100 × 5 = 3500, the total the receipt check below counts.
            var cassetteId = AddCassette(1000, 3, 100, 5);
            var first = AddClosedPayment(300);
            Sql("INSERT INTO payment_params (pay_id, name, value) VALUES ($p0, 'account', '42')", first);
            // A second payment, with no closed flag, for another service; the test expects it to
            // be sent as well, after the first.
            Sql("INSERT INTO payments (service_id, amount, created) VALUES (2, 70, $p0)", DateTime.UtcNow);
            // The stub reports the cassette as taken out, the first precondition PerformEncash
            // checks.
            Validator.CurrentState = ValidatorState.Removed;
            DependencyManager.Resolve<IPaymentsReceiver>().SetErrorType(PR_ERROR_TYPE.REQUEST_FOR_ENCASHMENT, true);

            // The first argument, 5, is the value the server later records as RemovedBy.
            var printed = CaptureConsole(() => Assert.True(Encashment.PerformEncash(5, "Иванов", "ivanov", false).Result));

            Assert.Equal(new[] { 300m, 70m }, Server.Payments.Select(p => p.Amount));
            Assert.Equal("42", Server.Payments[0].Params["account"]);
            Assert.Equal(5, Server.ClosedCassettes.Single().RemovedBy);
            // Once every payment has been sent, nothing is left to send, so the lookup returns
            // null.
            Assert.Null(Db.CashPaymentToSend(new string[0]));
            Assert.Equal(Server.ClosedCassettes[0].TimeRemoved, Db.GetCassetteRemovedTime(cassetteId));
            // Splitting on the total gives one more piece than there are matches, so the test
            // counts exactly two printed copies.
            Assert.Equal(2, printed.Split("Итого сумма: 3500").Length - 1);
            Assert.True(Logged("Снята ошибка REQUEST_FOR_ENCASHMENT"));
        }

        [Fact]
        public void PerformRemoteEncash_AllowsCassetteInPlace_AndPrintsNothing()
        {
            AddPrinter();
            AddCassette(50, 2);

            // The validator stub is never set to Removed here, yet the remote path still succeeds.
            var printed = CaptureConsole(() => Assert.True(Encashment.PerformRemoteEncash(9).Result));

            Assert.Equal(9, Server.ClosedCassettes.Single().RemovedBy);
            Assert.DoesNotContain("ИНКАССАЦИЯ", printed);
        }

        [Fact]
        public void PrintEncashCheck_PrintsLastClosedOrGivenCassette()
        {
            AddPrinter();
            // One copy per call, so each capture holds a single receipt.
            Settings.PrintersSettings.EncashCheckCount = 1;
            // No cassette exists yet, so there is nothing closed to print.
            Assert.False(Encashment.PrintEncashCheck(1, "Иванов", "ivanov"));
            var first = AddCassette(500, 1);
            // Both cassettes are closed in turn, which makes the 10 × 4 cassette the last one
            // closed.
            Db.CloseCassette(1, DateTime.UtcNow);
            AddCassette(10, 4);
            Db.CloseCassette(1, DateTime.UtcNow);

            var last = CaptureConsole(() => Assert.True(Encashment.PrintEncashCheck(1, "Иванов", "ivanov")));
            var given = CaptureConsole(() => Assert.True(Encashment.PrintEncashCheck(1, "Иванов", "ivanov", first)));

            Assert.Contains("10 x 4 = 40", last);
            Assert.Contains("500 x 1 = 500", given);
            Assert.Contains("Инкассатор: Иванов (ivanov)", given);
        }

        [Fact]
        public void PrintEncashCheck_RefusesWhenPrinterNotReady()
        {
            // A printer stub with zero paper lines, which PrintEncashCheck treats as not ready.
            AddPrinter(0);
            Assert.False(Encashment.PrintEncashCheck(1, "Иванов", "ivanov", AddCassette(100, 1)));
        }

        [Fact]
        public void GetEncashCheckForEmail_RendersReceiptAsHtml()
        {
            // No printer is registered, and the HTML is still produced. The ampersand in the name
            // must come back escaped.
            var html = Encashment.GetEncashCheckForEmail(AddCassette(100, 2), 1, "Иванов & Ко", "ivanov");

            Assert.StartsWith("<html><body><pre>", html);
            Assert.Contains("100 x 2 = 200", html);
            Assert.Contains("Иванов &amp; Ко", html);
        }

        [Fact]
        public void PerformEncash_EarlyExits_ChangeNothing()
        {
            // Called again after each setup step, so each message shows the next precondition in
            // the order PerformEncash checks them.
            string Refusal() => Encashment.PerformEncash(1, "Иванов", "ivanov", false).Comment;
            AddClosedPayment(10);

            Assert.Equal("Кассета не снята, инкассация не может быть произведена", Refusal());
            Validator.CurrentState = ValidatorState.Removed;
            Assert.Equal("В БД не найдена открытая кассета. Инкассация не может быть произведена", Refusal());
            var cassetteId = AddCassette();
            // The cassette is open but has no bills.
            Assert.Equal("Нет купюр для инкассации. Инкассация не может быть произведена", Refusal());
            // Adding one bill and then closing the cassette moves the refusal on to the
            // closed-cassette check.
            Sql("INSERT INTO cassette_bills (cassette_id, nominal, count) VALUES ($p0, 100, 1)", cassetteId);
            Db.CloseCassette(1, DateTime.UtcNow);
            Assert.Equal("Кассета закрыта. Инкассация не может быть произведена", Refusal());
            // A fresh open cassette with bills; now only the receiver's Hold state blocks the
            // collection.
            AddCassette(100, 1);
            DependencyManager.Resolve<IPaymentsReceiver>().SetState(PrState.Hold);
            Assert.Equal("Текущее состояние модуля не позволяет произвести инкассацию", Refusal());

            // None of the refusals sent anything, and the closed payment is still waiting.
            Assert.Empty(Server.Payments);
            Assert.NotNull(Db.CashPaymentToSend(new string[0]));
        }

        [Fact]
        public void PerformEncash_ServerRefusal_LeavesCassetteOpenAndPaymentUnsent()
        {
            var cassetteId = AddCassette(100, 1);
            var payId = AddClosedPayment(10);
            // The server stub already holds a payment with the same PayID, which makes the
            // reconciliation fail.
            Server.Payments.Add(new Garvifen.BusinessObjects.Payments.Payment { PayID = payId });
            Validator.CurrentState = ValidatorState.Removed;

            var result = Encashment.PerformEncash(1, "Иванов", "ivanov", false);

            Assert.Equal("Сверка кассеты неуспешна. Инкассация не произведена. Обратитесь к менеджеру", result.Comment);
            Assert.Null(Db.GetCassetteRemovedTime(cassetteId));
            Assert.Equal(payId, Db.CashPaymentToSend(new string[0]).PayID);
            Assert.Empty(Server.ClosedCassettes);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PrintEncashCheck_PrinterError_IsLoggedAsEvent_AndFailsReceiverOnlyWithoutWorkWithoutPrinter(bool workWithoutPrinter)
        {
            // Three paper lines, which the test expects to make printing fail.
            AddPrinter(3);
            Settings.PrintersSettings.WorkWithoutPrinter = workWithoutPrinter;

            Assert.False(Encashment.PrintEncashCheck(1, "Иванов", "ivanov", AddCassette(100, 1)));

            Assert.Single(Sql("SELECT 1 FROM event_log WHERE source = 'PrinterModule' AND code = 'PrinterError'"));
            // The PRINTER_FAILED error is set only when WorkWithoutPrinter is off.
            Assert.Equal(!workWithoutPrinter, Logged("Установлена ошибка PRINTER_FAILED"));
        }

        [Fact]
        public void CheckFactory_RejectsMissingOrNonNumericParams()
        {
            var factory = DependencyManager.Resolve<IEncashmentCheckFactory>();

            var notNumber = Assert.Throws<InvalidContextParamsException>(() => factory.Create(
                new StringDictionary { { "cassette_id", "x" }, { "user_name", "a" }, { "user_login", "b" } }));
            // The exception carries the offending pair as text.
            Assert.Contains("cassette_id=x", notNumber.ContextParams);
            // user_login is missing here, which is also rejected.
            Assert.Throws<InvalidContextParamsException>(() => factory.Create(
                new StringDictionary { { "cassette_id", "1" }, { "user_name", "a" } }));
        }
    }
}
