/*
 * Object model of the e-receipt that the cash register stores as JSON and the tests read back.
 * Under UploaderExtension's settings, properties come out in camelCase, null values are dropped
 * and enums are written by name, such as "FC", "P" or "C". The header links each receipt to others
 * through uuids.
 */
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.EgyptianEReceipt.Dto
{
    public class SubmitReceiptsRequest
    {
        /// <summary>
        /// DoCheque stores only the first receipt of this list.
        /// </summary>
        public List<SubmitReceipt> Receipts { get; set; }
    }

    public class SubmitReceipt
    {
        public SubmitReceiptHeader Header { get; set; }
        public SubmitReceiptDocumentType DocumentType { get; set; }
        public SubmitReceiptSeller Seller { get; set; }
        public SubmitReceiptBuyer Buyer { get; set; }
        public List<SubmitReceiptItemDatum> ItemData { get; set; }
        public double TotalSales { get; set; }
        /// <summary>
        /// Null leaves the property out of the JSON, and the tests treat it as 0.
        /// </summary>
        public double? TotalCommercialDiscount { get; set; }
        public double? TotalItemsDiscount { get; set; }
        public List<SubmitReceiptDiscount> ExtraReceiptDiscountData { get; set; }
        public double NetAmount { get; set; }
        /// <summary>
        /// The tests hold it equal to TotalSales minus TotalCommercialDiscount plus the sum of
        /// TaxTotals, rounded to five places.
        /// </summary>
        public double TotalAmount { get; set; }
        public List<SubmitReceiptTaxTotal> TaxTotals { get; set; }
        /// <summary>
        /// The tests expect C for a cash-only cheque, V for card only and O when both are paid.
        /// </summary>
        public EnumPaymentMethod PaymentMethod { get; set; }
    }

    public class SubmitReceiptHeader
    {
        public DateTime DateTimeIssued { get; set; }
        public string ReceiptNumber { get; set; }
        /// <summary>
        /// The tests recompute it as SerializeHash of this receipt's JSON with Uuid set to empty.
        /// An empty string, unlike null, stays in that JSON.
        /// </summary>
        public string Uuid { get; set; }
        /// <summary>
        /// In the tests, this is the uuid of the receipt made just before this one.
        /// </summary>
        public string PreviousUuid { get; set; }
        /// <summary>
        /// For a refund, the tests expect the uuid of the order's stored sale.
        /// </summary>
        public string ReferenceUuid { get; set; }
        public EnumOrderdeliveryMode OrderdeliveryMode { get; set; }
    }

    public enum EnumOrderdeliveryMode
    {
        FC
    }

    public enum EnumReceiptType
    {
        Invoice,
        CreditNote
    }

    public class SubmitReceiptDocumentType
    {
        // The parameter is not named receiptType, so that reading a stored receipt back takes
        // ReceiptType ("S" or "R") from the JSON instead of parsing it as an EnumReceiptType.
        public SubmitReceiptDocumentType(EnumReceiptType type)
        {
            // When a stored receipt is read back, the parameter gets the enum's default Invoice,
            // so "S" is set first and then replaced by the JSON's value.
            ReceiptType = type == EnumReceiptType.CreditNote ? "R" : "S";
        }

        public string ReceiptType { get; set; }
    }

    public class SubmitReceiptSeller
    {
        public string Rin { get; set; }
        public string CompanyTradeName { get; set; }
        public string BranchCode { get; set; }
        public BranchAddress BranchAddress { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string ActivityCode { get; set; }
    }

    public class BranchAddress
    {
        public string Governate { get; set; }
        public string RegionCity { get; set; }
        public string Street { get; set; }
        public string BuildingNumber { get; set; }
        public string PostalCode { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }
    }

    public enum EnumSubmitReceiptBuyerType
    {
        P
    }

    public class SubmitReceiptBuyer
    {
        public EnumSubmitReceiptBuyerType Type { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class SubmitReceiptItemDatum
    {
        public string InternalCode { get; set; }
        public string Description { get; set; }
        public string ItemType { get; set; }
        public string ItemCode { get; set; }
        public string UnitType { get; set; }
        public double Quantity { get; set; }
        public double UnitPrice { get; set; }
        public double NetSale { get; set; }
        public double TotalSale { get; set; }
        public double Total { get; set; }
        public List<SubmitReceiptDiscount> CommercialDiscountData { get; set; }
        public List<SubmitReceiptTaxableItem> TaxableItems { get; set; }
    }

    public class SubmitReceiptDiscount
    {
        public double Amount { get; set; }
        public string Description { get; set; }
    }

    public class SubmitReceiptTaxableItem
    {
        public string TaxType { get; set; }
        public double Amount { get; set; }
        public string SubType { get; set; }
        public double Rate { get; set; }
    }

    public class SubmitReceiptTaxTotal
    {
        public string TaxType { get; set; }
        public double Amount { get; set; }
    }

    public enum EnumPaymentMethod
    {
        C,
        V,
        O
    }
}
