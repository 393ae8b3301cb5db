// Stand-in of the host program's plug-in API, written from the plug-in's calls alone: the data,
// dialog, message and exception types that the plug-in names or touches.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.View;

namespace Resto.Front.Api.Attributes
{
    /// <summary>The licence module that a plug-in needs; the host checks it before it starts the plug-in.</summary>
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

namespace Resto.Front.Api.Exceptions
{
    public sealed class EntityUsingException : Exception
    {
        public EntityUsingException(string message) : base(message)
        {
        }
    }
}

namespace Resto.Front.Api.Extensions
{
    using Resto.Front.Api.Data.Orders;

    public static class OperationServiceExtensions
    {
        /// <summary>Null when the order holds no data under the key.</summary>
        public static string TryGetOrderExternalDataByKey(this IOperationService operations, IOrder order, string key) =>
            order.ExternalData.TryGetValue(key, out var value) ? value : null;
    }
}

namespace Resto.Front.Api.Messages
{
    /// <summary>A message shown to the cashier.</summary>
    public sealed class Message
    {
        public Message(string text, bool isError)
        {
            Text = text;
            IsError = isError;
        }

        public string Text { get; }

        public bool IsError { get; }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public sealed class DiscountType
    {
        public DiscountType(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class DiscountCard
    {
        public DiscountCard(string cardNumber, string ownerName, DiscountType discountType)
        {
            CardNumber = cardNumber;
            OwnerName = ownerName;
            DiscountType = discountType;
        }

        public string CardNumber { get; }

        public string OwnerName { get; }

        public DiscountType DiscountType { get; }
    }

    /// <summary>What a sign-in gives; sign-in itself is not rebuilt.</summary>
    public sealed class Credentials
    {
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Closed
    }

    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }

        OrderStatus Status { get; }

        decimal ResultSum { get; }

        IReadOnlyList<Discount> Discounts { get; }

        IReadOnlyDictionary<string, string> ExternalData { get; }
    }

    public sealed class Discount
    {
        public Discount(DiscountType discountType)
        {
            DiscountType = discountType;
        }

        public DiscountType DiscountType { get; }
    }
}

namespace Resto.Front.Api.Data.View
{
    public sealed class CardInputDialogResult
    {
        /// <summary>
        /// track1, track3 and fullTrack are dropped in this stub; Track2 is the only track it
        /// keeps.
        /// </summary>
        public CardInputDialogResult(string track1, string track2, string track3, string fullTrack)
        {
            Track2 = track2;
        }

        public string Track2 { get; }
    }

    public interface IInputDialogResult
    {
    }

    public sealed class StringInputDialogResult : IInputDialogResult
    {
        public StringInputDialogResult(string result)
        {
            Result = result;
        }

        public string Result { get; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Null when the cashier cancels the dialog.</summary>
        IInputDialogResult ShowExtendedInputDialog(string title, string hint, ExtendedInputDialogSettings settings);
    }

    public interface IReceiptPrinter
    {
    }

    public sealed class ExtendedInputDialogSettings
    {
        public bool EnableNumericString { get; set; }

        public string TabTitleNumericString { get; set; }
    }
}
