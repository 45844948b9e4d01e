using System;
using SQLCompact;

namespace Resto.Front.Api.EgyptianEReceipt
{
    /// <summary>
    /// The plug-in that the host creates: it connects SQL Server Compact and registers the cash
    /// register's factory until it is disposed.
    /// </summary>
    public sealed class EtaPlugin : IFrontPlugin
    {
        private readonly IDisposable registration;

        public EtaPlugin()
        {
            SQL40.Initialize();
            registration = PluginContext.Operations.RegisterCashRegisterFactory(new EtaCashRegisterFactory());
        }

        public void Dispose()
        {
            registration.Dispose();
        }
    }
}
