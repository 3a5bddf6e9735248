// Stand-in of the POS front's plug-in API (Resto.Front.Api.V5): only what the plug-in calls.
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.V5.Data.Kitchen
{
    // In cooking order, so that ">= Cooked" means cooked or served.
    public enum KitchenOrderCookingItemStatus
    {
        Idle,
        Cooking,
        Cooked,
        Served
    }

    public interface IKitchenOrderCookingItem
    {
        KitchenOrderCookingItemStatus ProcessingStatus { get; }
    }

    public interface IKitchenOrder
    {
        Guid BaseOrderId { get; }
        int Number { get; }
        IReadOnlyList<IKitchenOrderCookingItem> Items { get; }
    }
}
