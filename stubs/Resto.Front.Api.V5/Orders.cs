// Stand-in of the POS front's plug-in API (Resto.Front.Api.V5): only what the plug-in calls.
using System;

namespace Resto.Front.Api.V5.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
    }
}
