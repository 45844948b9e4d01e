/*
 * Runs the plug-in outside the POS, with Host playing the host's services. Run installs the host
 * in PluginContext and creates the plug-in, which registers its cash register factory back with
 * the host. It then builds one register from the input's settings, starts it, hands it each cheque
 * in turn and may open the drawer. Everything logged or printed ends up in Host.Lines as well as
 * on the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.EgyptianEReceipt;
using Resto.Front.Api.Exceptions;

namespace Example
{
    /// <summary>
    /// Plays the POS host's part for the plug-in: Example.exe DATA_FOLDER INPUT.json
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Run(new Host(args[0], JObject.Parse(File.ReadAllText(args[1]))));
        }

        public static void Run(Host host)
        {
            // These must be set before the plug-in is built, because its constructor registers the
            // factory through Operations.
            PluginContext.Log = host;
            PluginContext.Operations = host;
            PluginContext.Integration = host;

            // Leaving this block disposes the registration, which is the host itself, so Factory
            // goes back to null.
            using (new EtaPlugin())
            {
                var settings = host.Factory.DefaultSettings;
                // DefaultSettings gives a new object each time, and it is filled here from the
                // input's settings object, which must be present.
                JsonConvert.PopulateObject(host.Input["settings"].ToString(), settings);
                var register = host.Factory.Create(Guid.NewGuid(), settings);
                register.Start();

                // A missing or null cheques list runs none. A DeviceException is written and the
                // next cheque still runs, but any other exception ends the run.
                foreach (var cheque in host.Input["cheques"]?.ToObject<List<ChequeTask>>() ?? new List<ChequeTask>())
                {
                    try
                    {
                        register.DoCheque(cheque);
                    }
                    catch (DeviceException e)
                    {
                        host.Write(e.Message);
                    }
                }

                // A missing or null flag casts to null, so only an explicit true opens the drawer.
                if ((bool?)host.Input["openDrawer"] == true)
                    register.OpenDrawer();
            }
        }
    }

    /// <summary>
    /// The host's services, on the input's orders and products; what it logs and prints goes to
    /// the console and to Lines.
    /// </summary>
    public class Host : IOperationService, IIntegrationService, ILog, IDisposable
    {
        private readonly string dataPath;
        public readonly JObject Input;
        public readonly List<string> Lines = new List<string>();
        public ICashRegisterFactory Factory;

        public Host(string dataPath, JObject input)
        {
            // CreateDirectory also makes any missing folder and yields its full path.
            this.dataPath = Directory.CreateDirectory(dataPath).FullName;
            Input = input;
        }

        public void Write(string line)
        {
            Lines.Add(line);
            Console.WriteLine(line);
        }

        public void Info(string message) => Write(message);
        public void Warn(string message) => Write($"WARN {message}");
        public void Error(string message, Exception exception) => Write($"ERROR {message}");
        public string GetDataStorageDirectoryPath() => dataPath;
        public void PrintReceiptCheque(Guid deviceId, Document document) => Write(document.Markup.ToString());
        public IEnumerable<IProduct> GetActiveProducts() => Input["products"]?.ToObject<List<Product>>() ?? new List<Product>();

        public IOrder TryGetOrderById(Guid orderId)
        {
            // Orders are keyed by the id's default string form, and a missing or non-object entry
            // yields null.
            return Input["orders"]?[orderId.ToString()] is JObject data ? new Order() { Data = data } : null;
        }

        public IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory)
        {
            Factory = factory;
            return this;
        }

        public void Dispose()
        {
            Factory = null;
        }
    }

    class Order : IOrder
    {
        public JObject Data;

        public string TryGetOrderExternalDataByKey(string key) => (string)Data[key];
    }

    class Product : IProduct
    {
        public string Number { get; set; }
        public string Name { get; set; }
    }
}
