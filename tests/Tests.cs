/*
 * Runs the example host end to end over a fresh data folder and checks the stored receipts:
 * totals, uuid chain and hash, refund links, buyer rules above 150000, payment method and
 * rounding. It also checks the drawer's printed markup, the EGS export in files of 30 and a few
 * helpers. Stored reads the database through PluginContext, which keeps the last host that Run
 * installed, so each check follows its run.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using Example;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Resto.Front.Api.EgyptianEReceipt.Dto;
using Resto.Front.Api.EgyptianEReceipt.Helpers;
using Resto.Front.Api.EgyptianEReceipt.Sql;
using Xunit;

namespace Tests
{
    // Each test runs the example host over a new data folder: plug-in, factory, cash register.
    public class Tests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets its own folder and database.
        /// </summary>
        private readonly string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly Guid order = Guid.NewGuid();
        private readonly Guid buyerOrder = Guid.NewGuid();

        private Host Run(object cheques, object products = null, bool openDrawer = false)
        {
            // Every run uses Rin 100200300 and one default activity code. Only buyerOrder has
            // buyer data, under ETA_TIN and ETA_SURNAME.
            var host = new Host(data, JObject.FromObject(new
            {
                settings = new { Rin = new { Value = "100200300" }, ActionCodeList = new { Values = new[] { new { Name = "5610", IsDefault = true } } } },
                orders = new Dictionary<string, object> { [buyerOrder.ToString()] = new { ETA_TIN = "29001011234567", ETA_SURNAME = "Hassan" } },
                products,
                cheques,
                openDrawer
            }));
            Program.Run(host);
            return host;
        }

        private static object Cheque(Guid orderId, decimal cash, decimal card, bool refund, params object[] sales)
        {
            // Each cheque has order number 7 and one card payment, even when the card sum is 0.
            return new { OrderId = orderId, OrderNumber = 7, IsRefund = refund, ResultSum = cash + card, OperationTime = DateTime.Now, CashPayment = cash, CardPayments = new[] { new { Sum = card } }, Sales = sales };
        }

        private static object Sale(decimal price, decimal amount, decimal sum)
        {
            return new { Name = $"Item {price}", Code = "5", Price = price, Amount = amount, Sum = sum, Vat = 14m };
        }

        private static SubmitReceipt Stored(Guid orderId, bool refund = false)
        {
            // Null when the order has no stored receipt of that kind.
            return new EtaContext().GetExistOrderById(orderId, refund)?.EtaData.FromJsonBinary<SubmitReceipt>();
        }

        private static void AssertBalanced(SubmitReceipt receipt)
        {
            Assert.Equal(receipt.TotalAmount, Math.Round(receipt.TotalSales - (receipt.TotalCommercialDiscount ?? 0) + receipt.TaxTotals.Sum(x => x.Amount), 5));
        }

        [Fact]
        public void SaleIsStoredBalancedHashedAndChained()
        {
            var first = Guid.NewGuid();
            // The line sums give 45.6 + 136.8 + 17.1 = 199.5, matching cash 100 + card 99.5. The
            // second line lists 57 × 3 = 171 but sums to 136.8, and the resulting gap of 34.2 /
            // 1.14 = 30 is the commercial discount asserted below.
            Run(new[] { Cheque(first, 10, 0, false, Sale(10, 1, 10)), Cheque(order, 100, 99.5m, false, Sale(22.8m, 2, 45.6m), Sale(57, 3, 136.8m), Sale(17.1m, 1, 17.1m)) });

            var receipt = Stored(order);
            Assert.Equal(199.5, receipt.TotalAmount);
            Assert.Equal(30, receipt.TotalCommercialDiscount);
            AssertBalanced(receipt);
            Assert.Equal(Stored(first).Header.Uuid, receipt.Header.PreviousUuid);
            var uuid = receipt.Header.Uuid;
            // The uuid must equal the hash of the receipt with its own uuid emptied.
            receipt.Header.Uuid = "";
            Assert.Equal(EtaSerializeExtension.SerializeHash(JsonConvert.SerializeObject(receipt, UploaderExtension.SerializerSettings)), uuid);
        }

        [Fact]
        public void RefundInALaterRunReferencesTheSale()
        {
            Run(new[] { Cheque(order, 50, 0, false, Sale(50, 1, 50)) });
            // A second run over the same folder finds the first run's sale in the database file.
            Run(new[] { Cheque(order, 50, 0, true, Sale(50, 1, 50)) });

            var refund = Stored(order, true);
            Assert.Equal("R", refund.DocumentType.ReceiptType);
            Assert.Equal(Stored(order).Header.Uuid, refund.Header.ReferenceUuid);
        }

        [Fact]
        public void OpenDrawerPrintsBellAndPulse()
        {
            // The drawer is opened by printing a document, which the host writes out as markup.
            var host = Run(null, openDrawer: true);

            Assert.Contains(host.Lines, x => x.StartsWith("<doc bell=\"\">") && x.Contains("<pulse />"));
        }

        [Fact]
        public void ProductsAreExportedAsEgsRequestsOfThirty()
        {
            // 65 products give files of 30, 30 and 5. Product 0 has no number, so its code ends in
            // eight zeros.
            Run(null, Enumerable.Range(0, 65).Select(x => new { Number = x == 0 ? null : $"{x}", Name = $"P{x}" }));

            var files = Directory.GetFiles(Path.Combine(data, "Items")).Select(x => JsonConvert.DeserializeObject<CreateEgs>(File.ReadAllText(x))).ToList();
            Assert.Equal(new[] { 5, 30, 30 }, files.Select(x => x.Items.Count).OrderBy(x => x));
            var items = files.SelectMany(x => x.Items).ToList();
            Assert.Contains(items, x => x.ItemCode == "EG-100200300-00000000" && x.CodeName == "P0");
            Assert.Contains(items, x => x.ItemCode == "EG-100200300-64" && x.CodeName == "P64");
        }

        [Fact]
        public void SaleOver150000NeedsBuyerIdAndSurnameButRefundDoesNot()
        {
            var refund = Guid.NewGuid();
            // Without ETA_TIN and ETA_SURNAME, the sale on order is refused with a logged reason.
            // The sale on buyerOrder is stored with its TIN, and the refund needs neither.
            var host = Run(new[] { Cheque(order, 150001, 0, false, Sale(150001, 1, 150001)), Cheque(buyerOrder, 150001, 0, false, Sale(150001, 1, 150001)), Cheque(refund, 150001, 0, true, Sale(150001, 1, 150001)) });

            Assert.Contains(host.Lines, x => x.StartsWith("Sum of order No. 7 more than 150000"));
            Assert.Null(Stored(order));
            Assert.Equal("29001011234567", Stored(buyerOrder).Buyer.Id);
            Assert.NotNull(Stored(refund, true));
        }

        [Fact]
        public void PaymentMethodFollowsCashAndCard()
        {
            var card = Guid.NewGuid();
            var cash = Guid.NewGuid();
            Run(new[] { Cheque(order, 5, 5, false, Sale(10, 1, 10)), Cheque(card, 0, 10, false, Sale(10, 1, 10)), Cheque(cash, 10, 0, false, Sale(10, 1, 10)) });

            Assert.Equal(EnumPaymentMethod.O, Stored(order).PaymentMethod);
            Assert.Equal(EnumPaymentMethod.V, Stored(card).PaymentMethod);
            Assert.Equal(EnumPaymentMethod.C, Stored(cash).PaymentMethod);
        }

        [Fact]
        public void RoundingGapGoesOntoALineOrTheChequeIsRefused()
        {
            var free = Guid.NewGuid();
            // 1.65 × 0.333 = 0.54945, which is 0.00055 short of the line's 0.55, yet the receipt
            // must still balance. The zero cheque is refused, and the DeviceException's message
            // lands in Lines.
            var host = Run(new[] { Cheque(order, 0.55m, 0, false, Sale(1.65m, 0.333m, 0.55m)), Cheque(free, 0, 0, false, Sale(0, 1, 0)) });

            AssertBalanced(Stored(order));
            Assert.Contains("The e-receipt of order No. 7 could not be made.", host.Lines);
            Assert.Null(Stored(free));
        }

        [Fact]
        public void DefaultTaxIsAlways14()
        {
            Assert.Equal(14, ((decimal?)null).GetDefaultTax());
            Assert.Equal(14, ((decimal?)5).GetDefaultTax());
        }

        [Fact]
        public void SplitListOfNoItemsYieldsNothing()
        {
            Assert.Empty(IikoExtensions.SplitList(new List<int>()));
        }

        [Fact]
        public void BadJsonGivesNull()
        {
            // No run happens here, so the log is pointed at a host by hand, and its input is never
            // read.
            PluginContext.Log = new Host(data, null);

            Assert.Null("{bad".FromJson<SubmitReceipt>());
            Assert.Null(new Binary(new byte[] { 123 }).FromJsonBinary<SubmitReceipt>());
        }

        [Fact]
        public void SerializeHashDigestsTheCanonicalText()
        {
            // "HEADER""UUID""""NUMBER""1""ITEMS""ITEMS""NAME""Tea""PRICE""10.0""ITEMS""NAME""Cake""PRICE""5.5""TOTAL""15.5"
            var json = "{\"header\":{\"uuid\":\"\",\"number\":1},\"items\":[{\"name\":\"Tea\",\"price\":10.0},{\"name\":\"Cake\",\"price\":5.5}],\"total\":15.5}";

            // Hash of the canonical text shown above, so any change to that text changes this
            // value.
            Assert.Equal("60ae2333bfe96798ee9029a06eec0f01b391caa935a63bed8e34e111feeeb38d", EtaSerializeExtension.SerializeHash(json));
        }
    }
}
