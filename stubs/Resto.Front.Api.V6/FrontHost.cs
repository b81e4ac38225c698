// Stand-in for the front program itself: a plain in-memory front host that does the front's part
// for the plug-in here. Its caller fills the products, orders and payment items and raises the events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using Resto.Front.Api.V6.Data.Assortment;
using Resto.Front.Api.V6.Data.Common;
using Resto.Front.Api.V6.Data.Orders;
using Resto.Front.Api.V6.Data.Payments;
using Resto.Front.Api.V6.Data.Security;
using Resto.Front.Api.V6.Exceptions;
using Resto.Front.Api.V6.UI;

namespace Resto.Front.Api.V6.Host
{
    public class ConsoleLog : ILog
    {
        public void Info(string message) => Console.WriteLine("INFO  " + message);

        public void Error(string message) => Console.WriteLine("ERROR " + message);

        public void Error(string message, Exception exception) => Error(message + " " + exception.Message);
    }

    public class Product : IProduct
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Number { get; set; }
        public decimal Price { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Sum { get; set; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public OrderStatus Status { get; set; }
        public List<IPaymentItem> Payments { get; } = new List<IPaymentItem>();
        IReadOnlyList<IPaymentItem> IOrder.Payments => Payments;
    }

    /// <summary>Sign-in stand-in: any PIN is taken and handed back as the credentials.</summary>
    public class PinCredentials : ICredentials
    {
        public string Pin { get; set; }
    }

    public class FrontHost : IOperationService, INotificationService, IIntegrationService
    {
        private readonly string _dataFolder;
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new Subject<EntityChangedEventArgs<IOrder>>();
        private readonly Subject<(IReceiptPrinter, IProgressBar)> _cafeSessionClosing = new Subject<(IReceiptPrinter, IProgressBar)>();

        public FrontHost(string dataFolder)
        {
            _dataFolder = dataFolder;
        }

        public List<Product> Products { get; } = new List<Product>();
        public List<Order> Orders { get; } = new List<Order>();
        /// <summary>The messages shown in the front's notification area.</summary>
        public List<string> Messages { get; } = new List<string>();

        /// <summary>Hands this host to the plug-ins through <see cref="PluginContext"/>.</summary>
        public void Start()
        {
            PluginContext.Log = new ConsoleLog();
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
        }

        public void RaiseOrderChanged(IOrder order) => _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order));

        public void RaiseCafeSessionClosing() => _cafeSessionClosing.OnNext((null, null));

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;

        public IObservable<(IReceiptPrinter Printer, IProgressBar ProgressBar)> CafeSessionClosing => _cafeSessionClosing;

        public string GetDataStorageDirectoryPath() => Directory.CreateDirectory(_dataFolder).FullName;

        public IOrder GetOrderById(Guid orderId) => Orders.Single(o => o.Id == orderId);

        public IEnumerable<IProduct> GetActiveProducts() => Products;

        public IProduct GetProductById(Guid productId) => Products.Single(p => p.Id == productId);

        public void ChangePaymentItemSum(decimal sum, decimal secondSum, decimal thirdSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            ((PaymentItem)paymentItem).Sum = sum;
        }

        public ICredentials AuthenticateByPin(string pin) => new PinCredentials { Pin = pin };

        public void AddNotificationMessage(string message, string source) => AddMessage("NOTIFICATION", message, source);

        public void AddErrorMessage(string message, string source) => AddMessage("ERROR MESSAGE", message, source);

        public void AddWarningMessage(string message, string source) => AddMessage("WARNING", message, source);

        /// <summary>Licence server stand-in: it always refuses, so no payment system is registered here.</summary>
        public IDisposable RegisterPaymentSystem(IExternalPaymentProcessor paymentSystem)
        {
            throw new LicenseRestrictionException("The licence server refused the payment system " + paymentSystem.GetType().Name);
        }

        private void AddMessage(string kind, string message, string source)
        {
            Messages.Add(message);
            Console.WriteLine($"{kind} [{source}] {message}");
        }
    }
}
