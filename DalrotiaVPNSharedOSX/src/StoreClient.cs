/*
 * Wraps StoreKit product lookups and purchases behind IStoreClient. Product requests run with a
 * StoreProductsDelegate, which keeps the latest products and raises ProductsChanged; this class
 * exposes that event by forwarding subscriptions. Purchases go to the default payment queue. Their
 * outcomes arrive through StorePaymentObserver and are finished and re-raised as Purchased or
 * PurchaseFailed. When a product request fails while offline, the last requested set of IDs is
 * requested again once the internet availability monitor reports a connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Messaging;
using Dalrotia.VPN.Core;
using Foundation;
using Serilog;
using StoreKit;

namespace Dalrotia.VPN.Shared.OSX
{
    public class StoreClient : IStoreClient
    {
        /// <summary>
        /// Holds the last requested set so OnRequestError can repeat the same request.
        /// </summary>
        NSSet latestProducts;

        /// <summary>
        /// Subscriptions go straight to the delegate's event, so handlers receive the delegate as
        /// sender rather than this client.
        /// </summary>
        public event EventHandler<EventArgs<ProductCatalogue>> ProductsChanged
        {
            add
            {
                productRequest.ProductsChanged += value;
            }
            remove
            {
                productRequest.ProductsChanged -= value;
            }
        }
        public event EventHandler<EventArgs<string>> Purchased;
        public event EventHandler<EventArgs<string>> PurchaseFailed;

        StoreProductsDelegate productRequest = new StoreProductsDelegate();
        StorePaymentObserver paymentObserver = new StorePaymentObserver();

        public StoreClient()
        {
            productRequest.RequestError += OnRequestError;

            paymentObserver.PaymentCompleted += OnPaymentCompleted;
            paymentObserver.PaymentFailed += OnPaymentFailed;

            // From here on, the queue delivers transaction updates to paymentObserver, whose
            // events were wired just above.
            SKPaymentQueue.DefaultQueue.AddTransactionObserver(paymentObserver);
        }

        public void RequestProductData(List<string> productIds)
        {
            var products = GetProducts(productIds);
            RequestProducts(products);
        }

        public void RequestProductPurchase(string productId)
        {
            // When payments are not allowed, the method returns without raising PurchaseFailed, so
            // callers get no event at all.
            if (!SKPaymentQueue.CanMakePayments)
            {
                Log.Debug("Can't make payments yet");
                return;
            }

            // The lookup searches only the products from the most recent response. An ID missing
            // from it, or any ID before a response arrives, raises PurchaseFailed at once.
            var product = productRequest.GetProduct(productId);
            if (product == null)
            {
                PurchaseFailed?.Invoke(this, new EventArgs<string>(productId));
                return;
            }
            var mutablePayment = SKMutablePayment.PaymentWithProduct(product);
            SKPaymentQueue.DefaultQueue.AddPayment(mutablePayment);
        }

        public string Receipt
        {
            get
            {
                try
                {
                    var data = NSData.FromUrl(NSBundle.MainBundle.AppStoreReceiptUrl);
                    // A missing receipt or a read error gives an empty string rather than null.
                    return data?.GetBase64EncodedString(NSDataBase64EncodingOptions.None) ?? string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }


        static NSSet GetProducts(List<string> productIds)
        {
            // For example, ["a", "b"] becomes a set of two NSStrings; duplicate IDs collapse into
            // one member.
            var nsIds = productIds.ConvertAll(id => new NSString(id)).ToArray();
            return NSSet.MakeNSObjectSet(nsIds);
        }

        public static ProductCatalogue GetProductCatalogue(SKProduct[] products)
        {
            var catalogue = new ProductCatalogue();
            foreach (var product in products)
            {
                var information = new ProductCatalogue.ProductInformation()
                {
                    ProductId = product.ProductIdentifier,
                    Price = product.LocalizedPrice()
                };
                catalogue.Catalogue.Add(information);
            }

            return catalogue;
        }

        void RequestProducts(NSSet products)
        {
            latestProducts = products;

            var request = new SKProductsRequest(products)
            {
                Delegate = productRequest
            };
            request.Start();
        }

        void OnPaymentCompleted(object sender, SKPaymentTransaction transaction)
        {
            // The transaction is finished before the event fires, so StoreKit does not deliver it
            // again.
            SKPaymentQueue.DefaultQueue.FinishTransaction(transaction);
            Purchased?.Invoke(this, new EventArgs<string>(transaction.Payment.ProductIdentifier));
        }

        void OnPaymentFailed(object sender, SKPaymentTransaction transaction)
        {
            SKPaymentQueue.DefaultQueue.FinishTransaction(transaction);
            PurchaseFailed?.Invoke(this, new EventArgs<string>(transaction.Payment.ProductIdentifier));
        }

        void OnRequestError(object sender, EventArgs args)
        {
            Log.Debug("Products information request error");

            var reachability = DiContainer.Resolve<IInternetAvailabilityMonitor>();
            // A failure while online is not retried. Only offline failures wait for a
            // reconnection.
            if (reachability.IsInternetAvailable)
            {
                return;
            }

            // The handler starts as null so the lambda can refer to itself and unsubscribe on its
            // first call, giving one retry per registration. Each offline error adds its own
            // handler.
            EventHandler handler = null;

            handler = new EventHandler((s, e) =>
            {
                Log.Debug("Products information retry");
                reachability.InternetConnected -= handler;

                var request = new SKProductsRequest(latestProducts)
                {
                    Delegate = productRequest
                };
                request.Start();
            });

            reachability.InternetConnected += handler;
        }
    }
}
