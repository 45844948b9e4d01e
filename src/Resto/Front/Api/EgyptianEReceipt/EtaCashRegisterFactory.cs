/*
 * Lets the host make ETA cash registers under the front name, each from its own fresh settings.
 */
using System;
using Resto.Front.Api.Data.Device.Settings;
using Resto.Front.Api.EgyptianEReceipt.Helpers;

namespace Resto.Front.Api.EgyptianEReceipt
{
    class EtaCashRegisterFactory : ICashRegisterFactory
    {
        public string CodeName => IikoExtensions.FrontName;

        public DeviceSettings DefaultSettings => new EtaCashRegisterSettings();

        public ICashRegister Create(Guid deviceId, DeviceSettings settings)
        {
            // Settings of another type throw InvalidCastException here.
            return new EtaCashRegister(deviceId, (EtaCashRegisterSettings)settings);
        }
    }
}
