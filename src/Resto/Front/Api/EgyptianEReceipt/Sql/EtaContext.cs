using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;
using Resto.Front.Api.EgyptianEReceipt.Helpers;

namespace Resto.Front.Api.EgyptianEReceipt.Sql
{
    /// <summary>
    /// The local SQL Server Compact database of stored receipts, created when it is missing.
    /// </summary>
    class EtaContext : DataContext
    {
        public EtaContext()
            : base($"Data Source={Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), $"EtaReceipts{IikoExtensions.VersionDB}.sdf")}")
        {
            if (!DatabaseExists())
                CreateDatabase();
        }

        public Table<EtaReceipt> Receipts => GetTable<EtaReceipt>();

        /// <summary>
        /// The newest stored receipt of the order and kind, or null.
        /// </summary>
        public EtaReceipt GetExistOrderById(Guid orderId, bool isRefund)
        {
            return Receipts.Where(x => x.OrderId == orderId && x.IsRefund == isRefund).OrderByDescending(x => x.Created).FirstOrDefault();
        }
    }

    [Table]
    class EtaReceipt
    {
        [Column(IsPrimaryKey = true)]
        public Guid Id { get; set; }

        [Column]
        public Guid OrderId { get; set; }

        /// <summary>
        /// True for a refund or a cancellation.
        /// </summary>
        [Column]
        public bool IsRefund { get; set; }

        [Column(DbType = "image")]
        public Binary EtaData { get; set; }

        [Column]
        public DateTime Created { get; set; }
    }
}
