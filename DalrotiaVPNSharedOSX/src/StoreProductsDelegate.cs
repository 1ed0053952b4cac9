/*
 * Receives StoreKit product responses and keeps the valid products for later lookup by ID. It then
 * reports either a new ProductCatalogue or a request error.
 */
using System;
using Dalrotia.Messaging;
using Dalrotia.VPN.Core;
using Foundation;
using Serilog;
using StoreKit;

namespace Dalrotia.VPN.Shared.OSX
{
    public class StoreProductsDelegate : SKProductsRequestDelegate
    {
        SKProduct[] storeProducts = new SKProduct[] { };

        public event EventHandler<EventArgs<ProductCatalogue>> ProductsChanged;
        public event EventHandler RequestError;

        public override void ReceivedResponse(SKProductsRequest request, SKProductsResponse response)
        {
            // This is replaced on every response, even an empty one, so GetProduct sees only the
            // latest products.
            storeProducts = response.Products;

            foreach (var invalidProduct in response.InvalidProducts)
            {
                Log.Debug("Invalid product id: " + invalidProduct);
                // An error is raised only when there are invalid IDs and no valid products. For
                // example, 2 invalid and 0 valid raises RequestError once, while 1 invalid and 2
                // valid gives a catalogue of 2. With no invalid and no valid products, an empty
                // catalogue goes out through ProductsChanged.
                if (storeProducts.Length == 0)
                {
                    RequestError?.Invoke(this, EventArgs.Empty);
                    return;
                }
            }

            ProductsChanged?.Invoke(this, new EventArgs<ProductCatalogue>(StoreClient.GetProductCatalogue(response.Products)));
        }

        public override void RequestFailed(SKRequest request, NSError error)
        {
            Log.Error("Product information error : " + error.Description);
            RequestError?.Invoke(this, EventArgs.Empty);
        }

        public SKProduct GetProduct(string productId)
        {
            // Returns null when no stored product has this identifier.
            return Array.Find(storeProducts, product => product.ProductIdentifier == productId);
        }
    }
}
