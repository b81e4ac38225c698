// Stand-in for the front program's plug-in API assembly Resto.Front.Api.V6, which no registry serves.
// It holds only the types and members that the AllaNor plug-in uses, written from the plug-in's calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.V6.Data.Assortment;
using Resto.Front.Api.V6.Data.Common;
using Resto.Front.Api.V6.Data.Orders;
using Resto.Front.Api.V6.Data.Payments;
using Resto.Front.Api.V6.Data.Security;
using Resto.Front.Api.V6.Data.View;
using Resto.Front.Api.V6.UI;

namespace Resto.Front.Api.V6
{
    public interface IFrontPlugin : IDisposable { }

    public interface IReceiptPrinter { }

    public interface IExternalPaymentProcessor { }

    public interface ILog
    {
        void Info(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IOperationService
    {
        IOrder GetOrderById(Guid orderId);
        IEnumerable<IProduct> GetActiveProducts();
        IProduct GetProductById(Guid productId);
        void ChangePaymentItemSum(decimal sum, decimal secondSum, decimal thirdSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        ICredentials AuthenticateByPin(string pin);
        void AddNotificationMessage(string message, string source);
        void AddErrorMessage(string message, string source);
        void AddWarningMessage(string message, string source);
        IDisposable RegisterPaymentSystem(IExternalPaymentProcessor paymentSystem);
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<(IReceiptPrinter Printer, IProgressBar ProgressBar)> CafeSessionClosing { get; }
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    /// <summary>The services that the front hands to its plug-ins; the host sets them.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static IIntegrationService Integration { get; set; }
    }
}

namespace Resto.Front.Api.V6.Extensions
{
    public static class NotificationServiceExtensions
    {
        public static IDisposable SubscribeOnCafeSessionClosing(this INotificationService service, Action<IReceiptPrinter, IProgressBar> handler)
        {
            return service.CafeSessionClosing.Subscribe(e => handler(e.Printer, e.ProgressBar));
        }
    }
}

namespace Resto.Front.Api.V6.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.V6.Exceptions
{
    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }

    public class PaymentActionCancelledException : Exception { }

    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.V6.UI
{
    public interface IProgressBar { }

    public interface IViewManager
    {
        bool ShowYesNoPopup(string title, string message);
        IInputResult ShowInputPopup(string title, InputTypes inputType);
    }
}

namespace Resto.Front.Api.V6.Data.View
{
    public enum InputTypes { Number }

    public interface IInputResult { }

    public interface INumberInputResult : IInputResult
    {
        long Number { get; }
    }
}

namespace Resto.Front.Api.V6.Data.Orders
{
    public enum OrderStatus { New, Closed, Deleted }

    public interface IOrder
    {
        Guid Id { get; }
        OrderStatus Status { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
    }
}

namespace Resto.Front.Api.V6.Data.Payments
{
    public interface IPaymentItem
    {
        Guid Id { get; }
    }

    public interface IPaymentDataContext { }
}

namespace Resto.Front.Api.V6.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }
        string Number { get; }
        decimal Price { get; }
    }
}

namespace Resto.Front.Api.V6.Data.Security
{
    public interface ICredentials { }

    public interface IUser { }
}

namespace Resto.Front.Api.V6.Data.Organization
{
    public interface IPointOfSale { }
}

namespace Resto.Front.Api.V6.Data.Common
{
    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }
}
