using System;
using System.Linq;
using System.Threading;
using LormeDor.Front.Plugins.AllaNor.Cache;
using LormeDor.Front.Plugins.AllaNor.WebApiClient;
using Resto.Front.Api.V6;
using Resto.Front.Api.V6.Data.Assortment;
using Resto.Front.Api.V6.Data.Orders;
using Resto.Front.Api.V6.Data.Security;
using Resto.Front.Api.V6.Data.Organization;
using Resto.Front.Api.V6.Data.Payments;
using Resto.Front.Api.V6.Data.View;
using Resto.Front.Api.V6.Exceptions;
using Resto.Front.Api.V6.UI;
using Resto.Front.Api.V6.Extensions;

namespace LormeDor.Front.Plugins.AllaNor
{
    /// <summary>
    /// Front payment system. It derives from MarshalByRefObject and returns a null lease, so the
    /// remote reference does not expire.
    /// </summary>
    sealed class PaymentProcessor : MarshalByRefObject, IExternalPaymentProcessor, IDisposable
    {
        private static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(10);

        private readonly OrderCheckinCache _checkinCache;

        /// <summary>
        /// Carries the prepared check-in from CollectData to OnPaymentAdded. Being a single field,
        /// it holds one collect/add sequence at a time.
        /// </summary>
        private OrderCheckin checkinToAdd;
        
        public string PaymentSystemKey { get; } = "AllaNor";

        public string PaymentSystemName { get; } = "AllaNor Loyalty API";
        
        public PaymentProcessor(OrderCheckinCache checkinCache)
        {
            PluginContext.Log.Info("Initializing Payment Processor");
            _checkinCache = checkinCache;
            PluginContext.Log.Info("Payment Processor is initialized");
        }
        
        public void Dispose() { }

        /// <summary>
        /// Flow: resolve an already linked guest, read the certificate number, hold it, find the
        /// matching product, then prepare a check-in.
        /// </summary>
        public void CollectData(Guid orderId
            , Guid paymentTypeId
            , IUser cashier
            , IReceiptPrinter printer
            , IViewManager viewManager
            , IPaymentDataContext context
            , IProgressBar progressBar)
        {
            try
            {
                PluginContext.Log.Info($"Collecting data for order {orderId}");
                Thread.Sleep(1);

                // Cleared first, so a failed collect does not leave the previous order's check-in
                // for OnPaymentAdded.
                checkinToAdd = null;
                
                IOrder order = PluginContext.Operations.GetOrderById(orderId);
                
                // Declining cancels the existing hold and drops the entry. Accepting loads it, and
                // it is replaced below once a new hold succeeds.
                if (_checkinCache.Contains(orderId))
                {
                    bool decision = viewManager.ShowYesNoPopup("К заказу уже привязан гость", "Продолжить работу с данным гостем?");
                    if (!decision)
                    {
                        // The observer can remove the entry while the popup is open, so it is
                        // checked again before cancelling.
                        if(_checkinCache.Contains(orderId))
                        {
                            AllaNorApiClient.Cancel(_checkinCache.GetById(orderId).OfferId);
                            _checkinCache.Delete(orderId);
                        }
                        throw new PaymentActionCancelledException();
                    }
                    else
                    {
                        if (!_checkinCache.TryGetById(orderId, out checkinToAdd))
                        {
                            throw new PaymentActionFailedException("Не удалось получить предыдущего гостя");
                        }
                    }
                }

                // A dismissed popup, or a result that is not a number input, yields null and
                // cancels the payment.
                var cardNumberResult = viewManager.ShowInputPopup("Введите номер сертифката", InputTypes.Number) as INumberInputResult;
                if (cardNumberResult == null) throw new PaymentActionCancelledException();

                // The certificate number is sent as the API's orderId. It also becomes OfferId for
                // later Cancel and Confirm calls.
                var holdResponse = AllaNorApiClient.Hold(cardNumberResult.Number.ToString());

                if (holdResponse.Status != "ok")
                {
                    if (String.IsNullOrEmpty(holdResponse.Error))
                        UI.MessagePopup.ShowPopup("Произошла неизвестная ошибка");
                    else UI.MessagePopup.ShowPopup(holdResponse.Error);
                    
                    // Not one of the pass-through types, so the catch below turns it into
                    // PaymentActionFailedException with the same message.
                    throw new OperationCanceledException();
                }

                // holdResponse.Offer == (Product).Number
                var product = PluginContext.Operations.GetActiveProducts().FirstOrDefault(p => p.Number == holdResponse.Offer);
                if (product == null)
                {
                    PluginContext.Log.Error("Couldn`t find product with item number " + holdResponse.Offer);
                    UI.MessagePopup.ShowPopup("Не удалось найти продукт с артикулом " + holdResponse.Offer);
                    // No check-in exists yet, so the hold is released by the certificate number
                    // directly.
                    AllaNorApiClient.Cancel(cardNumberResult.Number.ToString());
                    throw new OperationCanceledException();
                }
                else
                {
                    // the kept guest's check-in is replaced, so its hold is released
                    if (checkinToAdd != null) AllaNorApiClient.Cancel(checkinToAdd.OfferId);
                    // PaymentItemId stays empty until OnPaymentAdded fills it.
                    checkinToAdd = new OrderCheckin()
                    {
                        ProductId = product.Id,
                        OfferId = cardNumberResult.Number.ToString()
                    };
                }
            }
            catch (Exception e)
            {
                // Cancellation and failure exceptions pass through unchanged. Anything else,
                // including API WebExceptions, becomes a payment failure carrying its message.
                if (e is PaymentActionCancelledException || e is PaymentActionFailedException) throw e;
                throw new PaymentActionFailedException(e.Message);
            }
        }
        
        /// <summary>
        /// Confirms the held offer for the order. A missing orderId or a missing check-in fails the
        /// payment.
        /// </summary>
        public void Pay(decimal sum
            , Guid? orderId
            , Guid paymentTypeId
            , Guid transactionId
            , IPointOfSale pointOfSale
            , IUser cashier
            , IReceiptPrinter printer
            , IViewManager viewManager
            , IPaymentDataContext context
            , IProgressBar progressBar)
        {
            if (!orderId.HasValue) throw new PaymentActionFailedException("Что-то пошло не так...");
            var order = PluginContext.Operations.GetOrderById(orderId.Value);
            if (_checkinCache.TryGetById(order.Id, out var checkin))
            {
                AllaNorApiClient.Confirm(checkin.OfferId);
                // Removed only after Confirm returns. If Confirm throws, the entry remains and the
                // observer settles it when the order closes or is deleted.
                _checkinCache.Delete(order.Id);
            }
            else throw new PaymentActionFailedException("Что-то пошло не так...");
        }

        /// <summary>
        /// Метод будет вызван при необходимости экстренной отмены подтвержденного платежа.
        /// </summary>
        /// <param name="sum">Сумма платежа, который необходимо отменить.</param>
        /// <param name="orderId">Id заказа в iiko.Front, по которому необходимо отменить платеж, 
        /// может быть пустым (null), если отмена производится вне заказа.</param>
        /// <param name="paymentTypeId">Id вида оплаты в iiko.Front, с помощью которой был произведен
        /// подтверждённый платеж.</param>
        /// <param name="transactionId">Id транзакция в iiko.Front, которая создается в связи 
        /// с подтвержденным платежом.</param>
        /// <param name="pointOfSale">ТД, на котором производится оплата.</param>
        /// <param name="cashier">Кассир, который инициировал оплату.</param>
        /// <param name="printer">Сервис печати чеков.</param>
        /// <param name="viewManager">Сервис работы с формами.</param>
        /// <param name="context">Контекст данных, который задействован в рамках сбора данных.</param>
        /// <param name="progressBar">Прогрессбар текущего платежа. Если в каком-либо процессе 
        /// долгая обработка, то эти данные можно вывести с помощью 
        /// progressBar.UpdateProgress(0.63) </param>
        public void EmergencyCancelPayment(decimal sum
            , Guid? orderId
            , Guid paymentTypeId
            , Guid transactionId
            , IPointOfSale pointOfSale
            , IUser cashier
            , IReceiptPrinter printer
            , IViewManager viewManager
            , IPaymentDataContext context
            , IProgressBar progressBar)
        {
            // Emergency cancellation is always refused.
            throw new InvalidOperationException("Возвраты по данному заказу запрещены.");
        }

        /// <summary>
        /// Метод будет вызван при необходимости возврата подтвержденного платежа.
        /// </summary>
        /// <param name="sum">Сумма возврата.</param>
        /// <param name="orderId">Id заказа в iiko.Front.</param>
        /// <param name="paymentTypeId">Id вида оплаты в iiko.Front.</param>
        /// <param name="transactionId">Id транзакция в iiko.Front.</param>
        /// <param name="pointOfSale">ТД, на котором производится операция.</param>
        /// <param name="cashier">Кассир, который инициировал оплату.</param>
        /// <param name="printer">Сервис печати чеков.</param>
        /// <param name="viewManager">Сервис работы с формами.</param>
        /// <param name="context">Контекст данных, который задействован в рамках сбора данных.</param>
        /// <param name="progressBar">Прогрессбар текущего платежа. Если в каком-либо процессе 
        /// долгая обработка, то эти данные можно вывести с помощью progressBar.UpdateProgress(0.63) </param>
        public void ReturnPayment(decimal sum
            , Guid? orderId
            , Guid paymentTypeId
            , Guid transactionId
            , IPointOfSale pointOfSale
            , IUser cashier
            , IReceiptPrinter printer
            , IViewManager viewManager
            , IPaymentDataContext context
            , IProgressBar progressBar)
        {
            throw new InvalidOperationException("Возвраты по данному заказу запрещены.");
        }

        /// <summary>
        /// Метод будет вызван при необходимости возврата подтвержденного платежа, 
        /// без привязки к заказу.
        /// </summary>
        /// <param name="sum">Сумма возврата.</param>
        /// <param name="paymentTypeId">Id вида оплаты в iiko.Front.</param>
        /// <param name="pointOfSale">ТД, на котором производится операция.</param>
        /// <param name="cashier">Кассир, который инициировал оплату.</param>
        /// <param name="printer">Сервис печати чеков.</param>
        /// <param name="viewManager">Сервис работы с формами.</param>
        /// <param name="progressBar">Прогрессбар текущего платежа. Если в каком-либо процессе 
        /// долгая обработка, то эти данные можно вывести с помощью progressBar.UpdateProgress(0.63) </param>
        public void ReturnPaymentWithoutOrder(decimal sum
            , Guid paymentTypeId
            , IPointOfSale pointOfSale
            , IUser cashier
            , IReceiptPrinter printer
            , IViewManager viewManager
            , IProgressBar progressBar)
        {
            throw new InvalidOperationException("Возвраты оплаты без заказа запрещены.");
        }

                /// <summary>
                /// Выполняет операцию после добавления внешнего платежа в заказ.
                /// </summary>
                /// <param name="order">Заказ.</param>
                /// <param name="paymentItem">Внешний платеж.</param>
                /// <param name="cashier">Пользователь.</param>
                /// <param name="operationService">Сервис операций.</param>
                /// <param name="printer">Сервис печати.</param>
                /// <param name="viewManager">Сервис работы с формами.</param>
                /// <param name="progressBar">Прогрессбар.</param>
                /// <param name="context">Контекст данных платежей.</param>
        public void OnPaymentAdded(
            IOrder order
            , IPaymentItem paymentItem
            , IUser cashier
            , IOperationService operationService
            , IReceiptPrinter printer
            , IViewManager viewManager
            , IPaymentDataContext context
            , IProgressBar progressBar)
        {            
            // Depends on the check-in prepared by the preceding CollectData. Null means no collect
            // ran, or it failed before preparing one.
            if (checkinToAdd != null)
            {
                IProduct product = operationService.GetProductById(checkinToAdd.ProductId);
                decimal price = product.Price;

                // The payment sum is set to the product's price, whatever amount was entered. It
                // uses credentials from the fixed PIN rather than the cashier's.
                operationService.ChangePaymentItemSum(price, price, price, paymentItem, order, operationService.GetCredentials());
                
                // Stored so the observer can tell whether this payment was removed before the
                // order closed.
                checkinToAdd.PaymentItemId = paymentItem.Id;
                
                // A check-in already stored for the same order is replaced.
                _checkinCache.AddOrUpdate(order.Id, checkinToAdd);
            }                
            else throw new PaymentActionFailedException("Что - то пошло не так...");  
        }

        /// <summary>
        /// Callback - метод. Выполняет операцию после возврата или редактирования внешнего платежа (предварительная оплата).
        /// <para>В случае, когда основная сумма заказа оплачивается из нескольких платежных систем, где одна из которых <see cref="IExternalPaymentProcessor"/>, 
        /// то изменения данного платежа не приведет к коллбеку <see cref="OnPaymentAdded"/>, если требуется действие и на этот случай, то данный метод необходимо переопределить.</para>
        /// </summary>
        /// <param name="order">Заказ.</param>
        /// <param name="paymentItem">Внешний платеж.</param>
        /// <param name="cashier">Пользователь.</param>
        /// <param name="operationService">Сервис операций.</param>
        /// <param name="printer">Сервис печати.</param>
        /// <param name="viewManager">Сервис работы с формами.</param>
        /// <param name="progressBar">Прогрессбар.</param>
        /// <param name="context">Контекст данных платежей.</param>
        /// <returns><b> true </b> - требуется пересчет платежей (возможно скидки ограничили<b>суммарный лимит предоплаты</b>); 
        /// <b> false </b> - пересчет не требуется.
        /// </returns>
        public bool OnPreliminaryPaymentEditing(
            IOrder order,
            IPaymentItem paymentItem,
            IUser cashier,
            IOperationService operationService,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context,
            IProgressBar progressBar)
        {
            // Editing a preliminary payment is always refused.
            throw new OperationCanceledException();
        }

        public override object InitializeLifetimeService()
        {
            // Lifetime delegated to PluginService, lease - infinite
            return null;
        }
    }
}
