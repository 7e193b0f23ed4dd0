/*
 * The rules that the Dispatcher's payment pages rest on: a client service's commission, the
 * basket's rebuild, and the receiver's basket members writing the payments a cash collection sends.
 */
using System.Linq;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Interfaces.CashValidator.Enums;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Utilities;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Checks how basket items turn into payment rows, and that a cash collection then delivers
    /// them to Server.
    /// </summary>
    public class BasketTests : KioskTestBase
    {
        /// <summary>
        /// Shared service with a 2.5% commission, paid by card. Every basket item in these tests
        /// uses it.
        /// </summary>
        private static readonly KioskService Service = new KioskService
        {
            Service = new Service { Id = 101, Name = "Связь", PayMin = 10, PayMax = 15000, Commission = 2.5m },
            PayMethod = PaymentMethod.Card
        };

        /// <summary>
        /// Resolved on each use, so each read returns whatever basket the container currently
        /// holds.
        /// </summary>
        private static IClientServiceContext Basket => DependencyManager.Resolve<IClientServiceContext>();

        /// <summary>
        /// Adds the service and then sets the entered amount through the item's string-keyed
        /// indexer on the current item.
        /// </summary>
        private static IClientService AddService(decimal amount)
        {
            Basket.AddService(Service);
            Basket.CurrentItem["ClientService.UserMoneyInput"] = amount;
            return Basket.CurrentItem;
        }

        /// <summary>
        /// Adds a cassette of one 100 bill and marks the validator's cassette removed. It then
        /// asserts that encashment succeeds, which delivers the stored payments to Server.
        /// </summary>
        private void EncashAll()
        {
            AddCassette(100, 1);
            Validator.CurrentState = ValidatorState.Removed;
            Assert.True(DependencyManager.Resolve<IEncashmentManager>().PerformEncash(1, "Иванов", "ivanov", false).Result);
        }

        [Fact]
        public void Commission_IsServicePercentOfEnteredAmount_RoundedToKopecks()
        {
            // 333.33 × 2.5% = 8.33325, which rounds to 8.33. Adding the amount gives 333.33 + 8.33
            // = 341.66.
            var item = AddService(333.33m);

            Assert.Equal(333.33m, item.UserMoneyInput);
            Assert.Equal(8.33m, item.CommissionByPaySum);
            Assert.Equal(341.66m, item.PaySumWithCommission);
        }

        [Fact]
        public void Rebuild_ClearsBasketAndNcp_KeepsOnlyServicesMarkedValid()
        {
            AddService(100);
            Basket.NCPContext.NCPId = 5;
            // Clearing empties the services and also resets the NCP id set just above.
            Basket.ClearContext();
            Assert.Empty(Basket.ClientServices);
            Assert.Null(Basket.NCPContext.NCPId);

            var rebuilt = AddService(100);
            // An int written under VariableType.String is stored as the text "4401", as asserted
            // below.
            rebuilt["account", VariableType.String] = 4401;
            rebuilt.IsValid = true;
            AddService(50);
            // The second item was never marked valid, so only the first survives the removal.
            Basket.RemoveInvalidServices();

            // Assert.Same checks that the kept item is the very object added, not a rebuilt copy.
            Assert.Same(rebuilt, Basket.ClientServices.Single());
            Assert.Equal("4401", rebuilt.Properties["account"]);
        }

        [Fact]
        public void PayClientServices_RecordsPaidClosedPaymentsWithProperties_ThatEncashSends()
        {
            var item = AddService(200);
            item["account", VariableType.String] = "77";
            AddService(50);

            // Opens and closes both items as paid but keeps the basket.
            DependencyManager.Resolve<IPaymentsReceiver>().PayClientServices();
            EncashAll();

            // Payments arrive in basket order: 200 first, then 50.
            Assert.Equal(new[] { 200m, 50m }, Server.Payments.Select(p => p.Amount));
            Assert.All(Server.Payments, p => Assert.True(p.Paid));
            Assert.Equal("77", Server.Payments[0].Params["account"]);
            // The server's PayID is the lock id that opening gave the item.
            Assert.Equal(item.KioskLockId, Server.Payments[0].PayID);
        }

        [Fact]
        public void CardItems_OpenOncePerLock_PayAndCloseWithResult()
        {
            var receiver = DependencyManager.Resolve<IPaymentsReceiver>();
            var item = AddService(300);

            receiver.OpenAllCurrentItems();
            var lockId = item.KioskLockId;
            // A second open finds a nonzero lock id and adds nothing. The Assert.Single below
            // confirms only one payment exists.
            receiver.OpenAllCurrentItems();
            receiver.PayAllCurrentItems(true);
            // A parameter written straight to the database after payment, under the same lock id,
            // travels with the payment.
            DependencyManager.Resolve<IDBPaymentContext>().InsertPaymentParam(lockId, "Rrn", "000000000001");
            // clearBasket is true, so the basket is empty afterwards, as the last assertion
            // checks.
            receiver.CloseAllCurrentItems(true, true);
            EncashAll();

            var payment = Assert.Single(Server.Payments);
            Assert.Equal(lockId, payment.PayID);
            Assert.True(payment.Paid);
            Assert.Equal("000000000001", payment.Params["Rrn"]);
            Assert.Empty(Basket.ClientServices);
        }
    }
}
