/*
 * Holds the register's configuration. Each setting is a get-only object whose Value Json.NET's
 * PopulateObject fills in place.
 */
using Resto.Front.Api.Data.Device.Settings;

namespace Resto.Front.Api.EgyptianEReceipt
{
    /// <summary>
    /// The device's settings: the seller's data for the receipt, its activity codes and the debug flag.
    /// </summary>
    class EtaCashRegisterSettings : DeviceSettings
    {
        /// <summary>
        /// Forms the middle part of every EGS item code that Start makes.
        /// </summary>
        public DeviceStringSetting Rin { get; } = new DeviceStringSetting();
        public DeviceStringSetting CompanyTradeName { get; } = new DeviceStringSetting();
        public DeviceStringSetting BranchCode { get; } = new DeviceStringSetting();
        public DeviceStringSetting Governorate { get; } = new DeviceStringSetting();
        public DeviceStringSetting RegionCity { get; } = new DeviceStringSetting();
        public DeviceStringSetting Street { get; } = new DeviceStringSetting();
        public DeviceStringSetting BuildingNumber { get; } = new DeviceStringSetting();
        public DeviceStringSetting PostalCode { get; } = new DeviceStringSetting();
        public DeviceStringSetting Floor { get; } = new DeviceStringSetting();
        public DeviceStringSetting Room { get; } = new DeviceStringSetting();
        public DeviceStringSetting SerialNumber { get; } = new DeviceStringSetting();
        /// <summary>
        /// The tests give one value, 5610, marked as the default.
        /// </summary>
        public DeviceListSetting ActionCodeList { get; } = new DeviceListSetting();
        /// <summary>
        /// Passed to GenerateRequest and OpenCashDrawer.
        /// </summary>
        public DeviceBooleanSetting Debug { get; } = new DeviceBooleanSetting();
    }
}
