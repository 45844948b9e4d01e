/*
 * Turns each cheque into one stored receipt row and then saves that receipt's uuid, while Start
 * only writes the active products to disk as code requests. The register keeps one EtaContext for
 * its lifetime, opened in the host's data folder when the register is built.
 */
using System;
using System.Linq;
using System.Text;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.EgyptianEReceipt.Dto;
using Resto.Front.Api.EgyptianEReceipt.Helpers;
using Resto.Front.Api.EgyptianEReceipt.Sql;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.EgyptianEReceipt
{
    /// <summary>
    /// The cash register that the host drives: it builds and stores each cheque's e-receipt,
    /// opens the drawer and, when started, exports the active products as EGS code requests.
    /// </summary>
    class EtaCashRegister : ICashRegister
    {
        private readonly Guid deviceId;
        private readonly EtaCashRegisterSettings settings;
        private readonly EtaContext context = new EtaContext();

        public EtaCashRegister(Guid deviceId, EtaCashRegisterSettings settings)
        {
            this.deviceId = deviceId;
            this.settings = settings;
        }

        public void Start()
        {
            // A product without a number gets eight zeros. For example, Rin 100200300 and number
            // 64 give EG-100200300-64.
            var items = PluginContext.Operations.GetActiveProducts().Select(x => new CreateEgsItem()
            {
                ItemCode = $"EG-{settings.Rin.Value}-{(string.IsNullOrEmpty(x.Number) ? "00000000" : x.Number)}",
                CodeName = x.Name
            }).ToList();

            foreach (var chunk in IikoExtensions.SplitList(items))
                new CreateEgs() { Items = chunk }.SaveToDisk();
        }

        public void DoCheque(ChequeTask chequeTask)
        {
            var request = IikoExtensions.GenerateRequest(chequeTask, settings.Debug.Value, settings, context, deviceId);
            // When no request could be built, nothing is stored and no uuid is saved.
            if (request == null)
                throw new DeviceException($"The e-receipt of order No. {chequeTask.OrderNumber} could not be made.");

            var receipt = request.Receipts[0];
            // Refunds and cancellations are both stored with IsRefund set, so
            // GetExistOrderById(orderId, true) finds either.
            context.Receipts.InsertOnSubmit(new EtaReceipt()
            {
                Id = Guid.NewGuid(),
                OrderId = chequeTask.OrderId,
                IsRefund = chequeTask.IsRefund || chequeTask.IsCancellation,
                EtaData = Encoding.UTF8.GetBytes(receipt.ToJson()),
                Created = DateTime.Now
            });
            // SaveUuid runs only once the row is committed, and it is skipped if SubmitChanges
            // throws.
            context.SubmitChanges();
            receipt.Header.Uuid.SaveUuid();
        }

        public void OpenDrawer()
        {
            IikoExtensions.OpenCashDrawer(deviceId, IikoExtensions.FrontName, settings.Debug.Value);
        }
    }
}
