/*
 * Contract for in-app purchases: two request methods, events for a product catalogue, a completed
 * purchase and a failed one, and a Receipt string.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Messaging;

namespace Dalrotia.VPN.Core
{
    public interface IStoreClient
    {
        event EventHandler<EventArgs<ProductCatalogue>> ProductsChanged;

        event EventHandler<EventArgs<string>> Purchased;

        event EventHandler<EventArgs<string>> PurchaseFailed;

        string Receipt { get; }

        void RequestProductData(List<string> productIds);

        void RequestProductPurchase(string productId);
    }
}
