/*
 * Static helpers for a cash-register plugin that turns a fiscal cheque task into an e-receipt
 * submission request, plus JSON, logging, file and printing utilities. GenerateRequest reads buyer
 * data from the order, converts each sale line to VAT-exclusive amounts, sums tax and discount
 * totals, reconciles the receipt totals, fills the header, and then hashes the serialized receipt
 * into its Uuid. The header's previous Uuid comes from a file under the plugin's data-storage
 * directory, which SaveUuid writes and GetUuid reads. JSON helpers log failures and return empty
 * or null results instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.EgyptianEReceipt.Dto;
using Resto.Front.Api.EgyptianEReceipt.Sql;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.EgyptianEReceipt.Helpers
{
    static class IikoExtensions
    {
        public const string FrontName = "Eta CashRegister";
        /// <summary>
        /// Does nothing unless debug is true. Otherwise it serializes data to JSON and tags it with
        /// the caller's member, file name and line, which the compiler fills in. The text then goes
        /// to the string overload below.
        /// </summary>
        public static void Debug(this ILog log, object data, bool debug, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "", [System.Runtime.CompilerServices.CallerLineNumber] long LineNumber = 0, [System.Runtime.CompilerServices.CallerFilePath] string filename = "")
        {
            if (debug == false)
                return;

            // ToJson returns an empty string if serialization fails, so a failed dump still logs
            // its header.
            var t = data.ToJson();

            log.Debug($"{memberName} (file:{Path.GetFileName(filename)} , line {LineNumber}) ::\n{t}", debug);
        }
        /// <summary>
        /// Writes at Info level with a "(DEBUG)" prefix, so the output appears whenever debug is
        /// true, whatever the log's own level.
        /// </summary>
        public static void Debug (this ILog log, string text, bool debug)
        {
            if (debug == false)
                return;
            log.Info($"(DEBUG) " + text);
        }

        #region Uuid

        /// <summary>
        /// Each read combines the data-storage path with "old_uuid" and creates that folder if it
        /// is missing, so callers never need to check it.
        /// </summary>
        private static string UuidPath
        {
            get
            {
                var path = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "old_uuid");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }
        }

        /// <summary>
        /// Overwrites the single prev_uuid.dat file, so only the last saved Uuid is kept.
        /// </summary>
        public static void SaveUuid(this string uuid)
        {
            File.WriteAllText(Path.Combine(UuidPath, $"prev_uuid.dat"), uuid);
        }

        /// <summary>
        /// Returns an empty string when the file is missing or cannot be read, because the catch
        /// swallows every error. An empty PreviousUuid is then used in the next receipt header.
        /// </summary>
        public static string GetUuid()
        {
            string uuid = string.Empty;
            try
            {
                uuid = File.ReadAllText(Path.Combine(UuidPath, $"prev_uuid.dat"));
            }
            catch
            {
                
            }

            return uuid;
        }
        #endregion

        internal static void OpenCashDrawer(System.Guid deviceId, string printerName, bool debug)
        {
            PluginContext.Log.Debug($"OpenCashDrawer ({printerName}) :: started.", debug);

            // The markup is a "doc" element with an empty "bell" attribute and a "pulse" child.
            // printerName is used only in the log lines.
            XElement element = new XElement("doc", new XAttribute("bell", ""), new XElement("pulse"));

            var doc = new Document()
            {
                Markup = element
            };

            // The markup is sent as a receipt print job to deviceId.
            PluginContext.Operations.PrintReceiptCheque(deviceId, doc);

            PluginContext.Log.Debug($"OpenCashDrawer ({printerName}) :: finished.", debug);
        }

        public static double Round5(this double dec)
        {
            // Math.Round with no mode uses MidpointRounding.ToEven, so exact midpoints go to the
            // even fifth decimal.
            return Math.Round(dec, 5);
        }

        public static double Round3(this double dec)
        {
            return Math.Round(dec, 3);
        }

        /// <summary>
        /// Null or empty input is returned as it is, and a string no longer than len is returned
        /// unchanged. A negative len reaches Substring and throws ArgumentOutOfRangeException.
        /// </summary>
        public static string SubStr(this string str, int len)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            if (str.Length <= len)
                return str;

            return str.Substring(0, len);
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 JSON. Null data gives null. A decode error is logged and also
        /// gives null, so callers must check the result for null.
        /// </summary>
        internal static T FromJsonBinary<T>(this Binary data) where T : class
        {
            T t = null;
            try
            {
                if (data != null)
                    t = Encoding.UTF8.GetString(data.ToArray()).FromJson<T>();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"FromJsonBinary :: {e.Message}", e);
            }
            return t;
        }

        internal static string ToJson(this object obj)
        {
            string t = string.Empty;
            try
            {
                // Uses the same shared serializer settings as the request JSON. An exception is
                // logged and leaves the empty-string result.
                t = JsonConvert.SerializeObject(obj, UploaderExtension.SerializerSettings);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"ToJson :: {e.Message}", e);
            }
            return t;
        }

        internal static T FromJson<T>(this string str) where T : class
        {
            T t = null;
            try
            {
                // Any deserialization exception is logged and gives null. Malformed input never
                // throws to the caller.
                t = JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"ToJson :: {e.Message}", e);
            }
            return t;
        }

        /// <summary>
        /// Null maps to 14, any other value maps to 14, and 14 returns itself, so every call yields
        /// 14.
        /// </summary>
        public static double GetDefaultTax(this decimal? taxPercent)
        {
            if (taxPercent == null)
                return 14;
            if (taxPercent != 14)
                return 14;
            return (double)taxPercent;
        }

        public static SubmitReceiptsRequest GenerateRequest(Resto.Front.Api.Data.Device.Tasks.ChequeTask chequeTask, bool debug, EtaCashRegisterSettings etaSettings, EtaContext context, Guid deviceId)
        {
            PluginContext.Log.Debug("GenerateRequest :: started.", debug);

            // The order may not be found. Then etaTin and etaSurname stay null through the
            // null-conditional calls.
            var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            var etaTin = order?.TryGetOrderExternalDataByKey("ETA_TIN");
            var etaSurname = order?.TryGetOrderExternalDataByKey("ETA_SURNAME");

            // Sales over 150000 need the buyer's id and surname; refunds and cancellations are
            // exempt. The check sits before the try, so this DeviceException reaches the caller
            // instead of becoming a null result.
            if (chequeTask.IsRefund == false && chequeTask.IsCancellation == false && chequeTask.ResultSum > 150000)
            {
                if (string.IsNullOrEmpty(etaTin) || string.IsNullOrEmpty(etaSurname))
                    throw new DeviceException($"Sum of order No. {chequeTask.OrderNumber} more than 150000 ({chequeTask.ResultSum}), but Id or Surname not entered. Please return to order screen and try pay again.");
            }

            SubmitReceipt SubmitReceipt = null;

            try
            {
                // Refunds and cancellations become credit notes, everything else an invoice. If no
                // activity code is marked default, First throws; the catch below logs it and the
                // method returns null.
                SubmitReceipt = new SubmitReceipt()
                {
                    DocumentType = new SubmitReceiptDocumentType((chequeTask.IsRefund || chequeTask.IsCancellation) ? EnumReceiptType.CreditNote : EnumReceiptType.Invoice),
                    Seller = new SubmitReceiptSeller()
                    {
                        Rin = etaSettings.Rin.Value,
                        CompanyTradeName = etaSettings.CompanyTradeName.Value,
                        BranchCode = etaSettings.BranchCode.Value,
                        BranchAddress = new BranchAddress()
                        {
                            Governate = etaSettings.Governorate.Value,
                            RegionCity = etaSettings.RegionCity.Value,
                            Street = etaSettings.Street.Value,
                            BuildingNumber = etaSettings.BuildingNumber.Value,
                            PostalCode = etaSettings.PostalCode.Value,
                            Floor = etaSettings.Floor.Value,
                            Room = etaSettings.Room.Value
                        },
                        DeviceSerialNumber = etaSettings.SerialNumber.Value,
                        ActivityCode = etaSettings.ActionCodeList.Values.First(x => x.IsDefault).Name
                    },
                    Buyer = new SubmitReceiptBuyer()
                    {
                        Type = EnumSubmitReceiptBuyerType.P,
                        Id = etaTin,
                        Name = etaSurname
                    },
                    TotalSales = 0,
                    TotalCommercialDiscount = null,
                    TotalItemsDiscount = null,
                    ExtraReceiptDiscountData = null,
                    NetAmount = 0,
                    TotalAmount = 0
                };

                var items = new List<SubmitReceiptItemDatum>();

                var taxTotals = new List<SubmitReceiptTaxTotal>();

                // Each sale line is converted to VAT-exclusive values. Worked case: Price 114,
                // Amount 1, Sum 102.6 at 14% gives gross 100, net 90, unit price 100, discount 10,
                // tax 12.6.
                foreach (var item in chequeTask.Sales)
                {
                    var percent = GetDefaultTax(item.Vat);
                    // A null Price or Amount counts as zero here.
                    var price = (double)((item.Price ?? 0) * (item.Amount ?? 0));

                    // Unrounded VAT-exclusive gross. The discount below is taken from this value,
                    // not from roundedGrossTotal, so the rounding of the gross is not counted twice.
                    // Example: price 114 at 14% gives 100.
                    double grossTotal = price / (1 + percent / 100);

                    // The rounded gross becomes TotalSale. netTotal divides the discounted Sum by
                    // the same VAT factor, and the tax below is Sum minus this net.
                    double roundedGrossTotal = Round5(price / (1 + percent / 100));
                    double netTotal = Round5((double)(item.Sum ?? 0) / (1 + percent / 100));
                    double unitPrice = Round5((double)(item.Price ?? 0) / (1 + percent / 100));

                    var itemDiscount = Round5(grossTotal - netTotal);

                    var unroundedItemDiscount = grossTotal - netTotal;

                    var diff = itemDiscount - unroundedItemDiscount;

                    // Runs for every discounted line, not only when rounding left a remainder.
                    if (unroundedItemDiscount != 0)
                        PluginContext.Log.Warn($"{item.Name} - ({unroundedItemDiscount}) Exist discount difference {(decimal)diff}");

                    // Lines without a code are given "00000000". The sale item itself is modified,
                    // and the code also forms part of ItemCode.
                    if (string.IsNullOrEmpty(item.Code))
                        item.Code = "00000000";

                    items.Add(new SubmitReceiptItemDatum()
                    {
                        InternalCode = item.Code,
                        Description = item.Name,
                        ItemType = "EGS",
                        ItemCode = $"EG-{etaSettings.Rin.Value}-{item.Code}",
                        UnitType = "EA",
                        Quantity = Round5((double)item.Amount.Value),
                        UnitPrice = unitPrice,
                        NetSale = Round5(roundedGrossTotal - itemDiscount - diff),
                        TotalSale = roundedGrossTotal,
                        Total = Round5((double)(item.Sum ?? 0)),
                        CommercialDiscountData = itemDiscount > 0 ? new List<SubmitReceiptDiscount>()
                        {
                            new SubmitReceiptDiscount()
                            {
                                // Discount data is attached only when itemDiscount is positive. A
                                // line whose Sum exceeds Price times Amount gets no discount
                                // entry.
                                Amount = itemDiscount,
                                Description = "Discount"
                            }
                        } : null,
                        TaxableItems = new List<SubmitReceiptTaxableItem>()
                        {
                            new SubmitReceiptTaxableItem()
                            {
                                // Each line gets exactly one T1 / V009 tax entry, with its amount
                                // equal to the line Sum minus netTotal.
                                TaxType = "T1",
                                Amount = Round5((double)(item.Sum ?? 0) - netTotal),
                                SubType = "V009",
                                Rate = item.Vat.GetDefaultTax()
                            }
                        }

                    });
                }


                // Groups tax amounts by TaxType. Since every line carries a single T1 entry,
                // taxTotals ends with at most one element.
                foreach (var item in items)
                {
                    PluginContext.Log.Debug($"GenerateRequest :: {item.Description} start", debug);

                    item.TaxableItems.ForEach(tax =>
                    {
                        var taxTotal = taxTotals.FirstOrDefault(x => x.TaxType == tax.TaxType);
                        if (taxTotal == null)
                        {
                            taxTotal = new SubmitReceiptTaxTotal()
                            {
                                Amount = 0,
                                TaxType = tax.TaxType
                            };

                            taxTotals.Add(taxTotal);
                        }

                        taxTotal.Amount += tax.Amount;
                    });

                    // TotalCommercialDiscount stays null when no line has a positive discount, and
                    // this keeps it out of later arithmetic.
                    var commercialDiscount = item.CommercialDiscountData?.Sum(x => x.Amount) ?? 0;
                    if (commercialDiscount > 0)
                    {
                        if (SubmitReceipt.TotalCommercialDiscount == null)
                            SubmitReceipt.TotalCommercialDiscount = 0;

                        SubmitReceipt.TotalCommercialDiscount += commercialDiscount;

                        PluginContext.Log.Debug($"GenerateRequest :: {item.Description} finished", debug);
                    }
                }

                if (SubmitReceipt.TotalCommercialDiscount != null)
                    SubmitReceipt.TotalCommercialDiscount = Round5((double)SubmitReceipt.TotalCommercialDiscount);

                // Totals are summed unrounded and rounded once, so per-line rounding does not pile
                // up.
                taxTotals.ForEach(x => x.Amount = Round5(x.Amount));

                SubmitReceipt.ItemData = items;
                // Cash together with card gives O, cash alone gives C, card alone gives V, and
                // anything else gives C. A null CardPayments list makes the card comparisons
                // false.
                SubmitReceipt.PaymentMethod = chequeTask.CashPayment > 0 ? (chequeTask.CardPayments?.Sum(x => x.Sum) > 0 ? EnumPaymentMethod.O : EnumPaymentMethod.C) : (chequeTask.CashPayment == 0 && chequeTask.CardPayments?.Sum(x => x.Sum) > 0 ? EnumPaymentMethod.V : EnumPaymentMethod.C);
                SubmitReceipt.TaxTotals = taxTotals;
                SubmitReceipt.NetAmount = Round5(items != null ? items.Sum(x => x.NetSale) : 0);
                SubmitReceipt.TotalAmount = Round5(items != null ? items.Sum(x => x.Total) : 0);
                SubmitReceipt.TotalSales = Round5(items != null ? items.Sum(x => x.TotalSale) : 0);

                // Reconciliation: TotalAmount should equal TotalSales minus the discount plus the
                // taxes. In the worked case, 102.6 minus (100 minus 10 plus 12.6) is 0, so nothing
                // changes.
                var sumtaxes = (decimal)(SubmitReceipt.TaxTotals?.Sum(x => x.Amount) ?? 0);

                var difference = (decimal)Round5(SubmitReceipt.TotalAmount) - ((decimal)Round5(SubmitReceipt.TotalSales) - (decimal)Round5(SubmitReceipt.TotalCommercialDiscount ?? 0) + sumtaxes);

                // The remainder goes to the first line whose TotalSale exceeds its absolute value.
                // If no line qualifies, for example when there are no sales, First throws and the
                // result is null.
                var first = SubmitReceipt.ItemData.First(t => (decimal)t.TotalSale > Math.Abs(difference));

                first.TotalSale = Round5(first.TotalSale + (double)difference);
                SubmitReceipt.TotalSales = Round5(SubmitReceipt.TotalSales + (double)difference);
                SubmitReceipt.NetAmount = Round5(SubmitReceipt.NetAmount + (double)difference);

                SubmitReceipt.Header = new SubmitReceiptHeader()
                {
                    DateTimeIssued = chequeTask.OperationTime.ToUniversalTime(),
                    ReceiptNumber = $"{chequeTask.OrderNumber}",
                    Uuid = "",
                    PreviousUuid = GetUuid(),
                    OrderdeliveryMode = EnumOrderdeliveryMode.FC
                };

                if (chequeTask.IsRefund || chequeTask.IsCancellation)
                {
                    // For refunds and cancellations, the stored receipt for this order is
                    // deserialized and its Uuid becomes ReferenceUuid. Missing data leaves the
                    // reference empty.
                    var exist = context.GetExistOrderById(chequeTask.OrderId, false);

                    var dto = exist?.EtaData?.FromJsonBinary<SubmitReceipt>();

                    var refUuid = dto?.Header?.Uuid ?? string.Empty;

                    SubmitReceipt.Header.ReferenceUuid = refUuid;
                }

                var json = JsonConvert.SerializeObject(SubmitReceipt, UploaderExtension.SerializerSettings);

                PluginContext.Log.Debug(json, debug);

                // The hash is taken over the JSON with an empty Uuid and is then written into the
                // header, so a later re-serialization differs from the hashed text.
                SubmitReceipt.Header.Uuid = EtaSerializeExtension.SerializeHash(json);

                PluginContext.Log.Debug(SubmitReceipt, debug);
            }
            catch (Exception e)
            {
                // Every failure inside the try ends here, and the caller gets null instead of an
                // exception.
                PluginContext.Log.Error($"GenerateRequest :: {e.Message}", e);

                return null;
            }

            var request = new SubmitReceiptsRequest()
            {
                Receipts = new List<SubmitReceipt>() { SubmitReceipt }
            };

            // The full request is logged at Info on every call, whatever the debug flag.
            PluginContext.Log.Info($"{JsonConvert.SerializeObject(request, UploaderExtension.SerializerSettings)}");

            PluginContext.Log.Debug("GenerateRequest :: finished.", debug);

            return request;
        }

        /// <summary>
        /// Each read builds the "Items" folder path under data storage and creates the folder if
        /// needed.
        /// </summary>
        public static string ItemPath
        {
            get
            {
                string path = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "Items");

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }
        }

        /// <summary>
        /// Every call writes a new file named with a fresh GUID, so earlier files are never
        /// overwritten. A null list writes nothing.
        /// </summary>
        public static void SaveToDisk(this CreateEgs list)
        {
            if (list == null)
                return;
            File.WriteAllText(Path.Combine(ItemPath, $"item-{Guid.NewGuid()}.json"), list.ToJson());
        }

        public static string VersionDB = "002";
        /// <summary>
        /// Returns consecutive chunks of nSize items, with a shorter last chunk: 65 items give 30,
        /// 30 and 5. As an iterator, it does no work, and a null list does not throw, until it is
        /// enumerated.
        /// </summary>
        public static IEnumerable<List<T>> SplitList<T>(List<T> items, int nSize = 30)
        {
            for (int i = 0; i < items.Count; i += nSize)
            {
                yield return items.GetRange(i, Math.Min(nSize, items.Count - i));
            }
        }
    }
}
