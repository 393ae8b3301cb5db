// Stand-in of the host program: a plain in-memory front of house that lets the plug-in run. It is
// not the host rebuilt: no discount arithmetic, no revision checks and one cashier's PIN for sign-in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Messages;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public sealed class InMemoryFront : IOperationService, IViewManager, IReceiptPrinter
    {
        private readonly Notifications notifications = new Notifications();
        private readonly List<DiscountType> discountTypes;
        private readonly List<Order> orders = new List<Order>();
        private readonly List<DiscountCard> cards = new List<DiscountCard>();
        private readonly List<(string Caption, Action<IOrder> Press)> buttons = new List<(string, Action<IOrder>)>();
        private readonly ConcurrentQueue<Message> messages = new ConcurrentQueue<Message>();

        /// <summary>Sets the plug-in context up with this front, its discount types and its data folder.</summary>
        public InMemoryFront(string dataFolder, params string[] discountTypeNames)
        {
            Directory.CreateDirectory(dataFolder);
            discountTypes = discountTypeNames.Select(name => new DiscountType(name)).ToList();
            PluginContext.Integration = new Integration(dataFolder);
            PluginContext.Notifications = notifications;
            PluginContext.Operations = this;
        }

        /// <summary>The notification and error messages shown so far, in order.</summary>
        public IEnumerable<Message> Messages => messages;

        /// <summary>What the cashier types into the next dialog; null cancels it.</summary>
        public string DialogAnswer { get; set; }

        /// <summary>The one PIN that AuthenticateByPin takes.</summary>
        public string CashierPin { get; set; }

        public IEnumerable<string> Buttons => buttons.Select(button => button.Caption);

        public int Subscriptions => notifications.Subscriptions;

        /// <summary>Starts a plug-in as the host does: only when the licence server grants its module.</summary>
        public IFrontPlugin LoadPlugin(Type pluginType)
        {
            var moduleId = pluginType.GetCustomAttribute<PluginLicenseModuleIdAttribute>().ModuleId;
            if (!LicenseServer.IsModuleLicensed(moduleId))
            {
                PluginContext.Log.Error($"{pluginType.Name} not loaded: the licence for module {moduleId} was refused.");
                return null;
            }

            return (IFrontPlugin)Activator.CreateInstance(pluginType);
        }

        // What a cashier does.

        public void OpenCafeSession() => notifications.CafeSessionOpening.Raise((this, this));

        public void CloseCafeSession() => notifications.CafeSessionClosing.Raise((this, this));

        public IOrder MakeOrder()
        {
            var order = new Order(orders.Count + 1);
            orders.Add(order);
            return order;
        }

        public bool SlideCard(IOrder order, string track) =>
            notifications.OrderEditCardSlided.Raise((new CardInputDialogResult(null, track, null, track), order, this, this));

        /// <summary>Presses each button with that caption; one on the order edit screen gets the order.</summary>
        public void PressButton(string caption, IOrder order = null)
        {
            foreach (var button in buttons.Where(button => button.Caption == caption).ToList())
                button.Press(order);
        }

        public void CloseOrder(IOrder order, decimal resultSum)
        {
            ((Order)order).ResultSum = resultSum;
            ((Order)order).Status = OrderStatus.Closed;
        }

        // What the plug-in calls.

        public IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback) =>
            AddButton(caption, order => callback(this));

        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder, IOperationService, IViewManager)> callback) =>
            AddButton(caption, order => callback((order, this, this)));

        private IDisposable AddButton(string caption, Action<IOrder> press)
        {
            var button = (caption, press);
            buttons.Add(button);
            return new Handle(() => buttons.Remove(button));
        }

        public void AddNotificationMessage(string message, string source, TimeSpan timeout = default(TimeSpan)) =>
            Show(message, source, false);

        public void AddErrorMessage(string message, string source, TimeSpan timeout) => Show(message, source, true);

        private void Show(string text, string source, bool isError)
        {
            Console.WriteLine($"{(isError ? "ERROR MESSAGE" : "MESSAGE")} [{source}] {text}");
            messages.Enqueue(new Message(text, isError));
        }

        public IReadOnlyList<DiscountType> GetDiscountTypes() => discountTypes;

        public DiscountCard SearchDiscountCardByNumber(string cardNumber) =>
            cards.FirstOrDefault(card => card.CardNumber == cardNumber);

        public DiscountCard CreateDiscountCard(string cardNumber, string ownerName, string comment, DiscountType discountType)
        {
            var card = new DiscountCard(cardNumber, ownerName, discountType);
            cards.Add(card);
            return card;
        }

        public IOrder GetOrderById(Guid orderId) => orders.Single(order => order.Id == orderId);

        /// <summary>
        /// includeDeleted is ignored in this stub, which has no way to delete an order, so every
        /// order made by MakeOrder is returned whatever the flag.
        /// </summary>
        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted) => orders;

        public Credentials AuthenticateByPin(string pin) =>
            pin == CashierPin ? new Credentials() : throw new UnauthorizedAccessException("Wrong PIN.");

        /// <summary>
        /// isPublic and credentials are ignored in this stub; a second value under the same key
        /// replaces the first.
        /// </summary>
        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, Credentials credentials) =>
            ((Order)order).Data[key] = value;

        public void AddDiscountByCardNumber(string cardNumber, IOrder order, DiscountCard discountCard, Credentials credentials)
        {
            if (discountCard.DiscountType == null)
                throw new EntityUsingException($"Card {cardNumber} has no discount type to apply.");
            ((Order)order).AppliedDiscounts.Add(new Discount(discountCard.DiscountType));
        }

        /// <summary>
        /// No dialog appears in this stub: title, hint and settings are ignored, and the preset
        /// DialogAnswer comes back at once in place of the cashier's input.
        /// </summary>
        public IInputDialogResult ShowExtendedInputDialog(string title, string hint, ExtendedInputDialogSettings settings) =>
            DialogAnswer == null ? null : new StringInputDialogResult(DialogAnswer);

        private sealed class Order : IOrder
        {
            public readonly List<Discount> AppliedDiscounts = new List<Discount>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();

            public Order(int number)
            {
                Number = number;
            }

            public Guid Id { get; } = Guid.NewGuid();

            public int Number { get; }

            public OrderStatus Status { get; set; }

            public decimal ResultSum { get; set; }

            public IReadOnlyList<Discount> Discounts => AppliedDiscounts;

            public IReadOnlyDictionary<string, string> ExternalData => Data;
        }
    }

    /// <summary>Stand-in of the licence server: it refuses every module.</summary>
    public static class LicenseServer
    {
        public static bool IsModuleLicensed(int moduleId) => false;
    }
}
