// Stand-in for the POS host's API (Resto.Front.Api), which is not on any registry: only the
// members that the plug-in calls or implements. The example plays the host that fills it.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data;
using Resto.Front.Api.Data.Device.Settings;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;

namespace Resto.Front.Api
{
    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception);
    }

    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static IIntegrationService Integration { get; set; }
    }

    public interface IOperationService
    {
        IOrder TryGetOrderById(Guid orderId);
        void PrintReceiptCheque(Guid deviceId, Document document);
        IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory);
        IEnumerable<IProduct> GetActiveProducts();
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ICashRegisterFactory
    {
        string CodeName { get; }
        DeviceSettings DefaultSettings { get; }
        ICashRegister Create(Guid deviceId, DeviceSettings settings);
    }

    public interface ICashRegister
    {
        void Start();
        void DoCheque(ChequeTask chequeTask);
        void OpenDrawer();
    }
}

namespace Resto.Front.Api.Data
{
    public interface IOrder
    {
        string TryGetOrderExternalDataByKey(string key);
    }

    public interface IProduct
    {
        string Number { get; }
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Print
{
    public class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class DeviceException : Exception
    {
        public DeviceException(string message)
            : base(message)
        {
        }
    }
}

namespace Resto.Front.Api.Data.Device.Settings
{
    public class DeviceSettings
    {
    }

    public class DeviceStringSetting
    {
        public string Value { get; set; }
    }

    public class DeviceBooleanSetting
    {
        public bool Value { get; set; }
    }

    public class DeviceListSetting
    {
        public List<DeviceListValue> Values { get; } = new List<DeviceListValue>();
    }

    public class DeviceListValue
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid OrderId { get; set; }
        public int OrderNumber { get; set; }
        public bool IsRefund { get; set; }
        public bool IsCancellation { get; set; }
        public decimal ResultSum { get; set; }
        public DateTime OperationTime { get; set; }
        public decimal CashPayment { get; set; }
        public List<ChequeCardPayment> CardPayments { get; set; }
        public List<ChequeSale> Sales { get; set; }
    }

    public class ChequeCardPayment
    {
        public decimal Sum { get; set; }
    }

    public class ChequeSale
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public decimal? Price { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Sum { get; set; }
        public decimal? Vat { get; set; }
    }
}
