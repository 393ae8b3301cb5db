// Stand-in of the host program's plug-in API, written from the plug-in's calls alone: what the host
// hands every plug-in. The in-memory front (InMemoryFront.cs) fills it in.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>A plug-in; the host disposes it when it unloads it.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public static class PluginContext
    {
        public static Log Log { get; } = new Log();
        public static Integration Integration { get; internal set; }
        public static Notifications Notifications { get; internal set; }
        public static IOperationService Operations { get; internal set; }
    }

    /// <summary>The host's log, written to the console.</summary>
    public sealed class Log
    {
        public void Info(string message) => Console.WriteLine("INFO  " + message);

        public void Error(string message) => Console.WriteLine("ERROR " + message);

        public void Error(string message, Exception exception) => Error(message + "\n" + exception);
    }

    public sealed class Integration
    {
        private readonly string dataFolder;

        internal Integration(string dataFolder)
        {
            this.dataFolder = dataFolder;
        }

        public string GetDataStorageDirectoryPath() => dataFolder;
    }

    public sealed class Notifications
    {
        public Notification<(IReceiptPrinter, IViewManager)> CafeSessionOpening { get; } =
            new Notification<(IReceiptPrinter, IViewManager)>();

        public Notification<(IReceiptPrinter, IViewManager)> CafeSessionClosing { get; } =
            new Notification<(IReceiptPrinter, IViewManager)>();

        public Notification<(CardInputDialogResult, IOrder, IOperationService, IViewManager)> OrderEditCardSlided { get; } =
            new Notification<(CardInputDialogResult, IOrder, IOperationService, IViewManager)>();

        internal int Subscriptions => CafeSessionOpening.Count + CafeSessionClosing.Count + OrderEditCardSlided.Count;
    }

    /// <summary>An event of the host. A handler is kept until its subscription is disposed.</summary>
    public sealed class Notification<T>
    {
        private readonly List<Func<T, bool>> handlers = new List<Func<T, bool>>();

        internal int Count => handlers.Count;

        public IDisposable Subscribe(Action<T> handler) => Subscribe(args =>
        {
            handler(args);
            return true;
        });

        public IDisposable Subscribe(Func<T, bool> handler)
        {
            // A delegate of its own, so that a second Dispose removes no other subscriber's handler.
            Func<T, bool> entry = args => handler(args);
            handlers.Add(entry);
            return new Handle(() => handlers.Remove(entry));
        }

        /// <summary>Hands the event to each handler; true when one of them took it.</summary>
        internal bool Raise(T args) => handlers.ToList().Aggregate(false, (taken, handler) => handler(args) | taken);
    }

    internal sealed class Handle : IDisposable
    {
        private readonly Action remove;

        internal Handle(Action remove)
        {
            this.remove = remove;
        }

        public void Dispose() => remove();
    }

    public interface IOperationService
    {
        IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback);

        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder, IOperationService, IViewManager)> callback);

        void AddNotificationMessage(string message, string source, TimeSpan timeout = default(TimeSpan));

        void AddErrorMessage(string message, string source, TimeSpan timeout);

        IReadOnlyList<DiscountType> GetDiscountTypes();

        /// <summary>Null when no card has that number.</summary>
        DiscountCard SearchDiscountCardByNumber(string cardNumber);

        DiscountCard CreateDiscountCard(string cardNumber, string ownerName, string comment, DiscountType discountType);

        IOrder GetOrderById(Guid orderId);

        IReadOnlyList<IOrder> GetOrders(bool includeDeleted);

        Credentials AuthenticateByPin(string pin);

        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, Credentials credentials);

        /// <summary>Throws EntityUsingException when the card has no discount type to apply.</summary>
        void AddDiscountByCardNumber(string cardNumber, IOrder order, DiscountCard discountCard, Credentials credentials);
    }
}
