// Stand-in for macOS's StoreKit framework, a billing service, so it answers unpaid: it knows no
// product and every payment ends Failed, unless a test's own call adds a product
// (SKProductsRequest.AddTestProduct) or lets payments through (SKPaymentQueue.TestPaymentsSucceed).
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace StoreKit
{
    public class SKProduct : NSObject
    {
        public string ProductIdentifier { get; internal set; }

        public decimal Price { get; internal set; }

        public NSLocale PriceLocale { get; internal set; }
    }

    public class SKProductsResponse : NSObject
    {
        public SKProduct[] Products { get; internal set; }

        public string[] InvalidProducts { get; internal set; }
    }

    public class SKRequest : NSObject
    {
    }

    public class SKProductsRequestDelegate : NSObject
    {
        public virtual void ReceivedResponse(SKProductsRequest request, SKProductsResponse response)
        {
        }

        public virtual void RequestFailed(SKRequest request, NSError error)
        {
        }
    }

    public class SKProductsRequest : SKRequest
    {
        private static readonly List<SKProduct> knownProducts = new List<SKProduct>();
        private readonly string[] productIdentifiers;

        public SKProductsRequest(NSSet productIdentifiers)
        {
            this.productIdentifiers = productIdentifiers.ToArray<NSString>().Select(id => id.ToString()).ToArray();
        }

        public SKProductsRequestDelegate Delegate { get; set; }

        /// <summary>
        /// Only for tests: makes the store know a product.
        /// </summary>
        public static void AddTestProduct(string productIdentifier, decimal price, string localeIdentifier)
        {
            lock (knownProducts)
            {
                knownProducts.Add(new SKProduct { ProductIdentifier = productIdentifier, Price = price, PriceLocale = new NSLocale(localeIdentifier) });
            }
        }

        public void Start()
        {
            SKProduct[] products;
            lock (knownProducts)
            {
                products = knownProducts.Where(p => productIdentifiers.Contains(p.ProductIdentifier)).ToArray();
            }
            // The delegate gets the response before Start returns, and RequestFailed is never
            // called. StoreKit answers later, asynchronously, and can report failures.
            Delegate?.ReceivedResponse(this, new SKProductsResponse
            {
                Products = products,
                InvalidProducts = productIdentifiers.Except(products.Select(p => p.ProductIdentifier)).ToArray()
            });
        }
    }

    public class SKPayment : NSObject
    {
        public string ProductIdentifier { get; protected set; }
    }

    public class SKMutablePayment : SKPayment
    {
        public static SKMutablePayment PaymentWithProduct(SKProduct product)
        {
            return new SKMutablePayment { ProductIdentifier = product.ProductIdentifier };
        }
    }

    public enum SKPaymentTransactionState
    {
        Purchasing,
        Purchased,
        Failed,
        Restored,
        Deferred
    }

    public class SKPaymentTransaction : NSObject
    {
        public SKPayment Payment { get; internal set; }

        public SKPaymentTransactionState TransactionState { get; internal set; }
    }

    public abstract class SKPaymentTransactionObserver : NSObject
    {
        public abstract void UpdatedTransactions(SKPaymentQueue queue, SKPaymentTransaction[] transactions);
    }

    public class SKPaymentQueue : NSObject
    {
        private readonly List<SKPaymentTransactionObserver> observers = new List<SKPaymentTransactionObserver>();

        public static SKPaymentQueue DefaultQueue { get; } = new SKPaymentQueue();

        /// <summary>
        /// Fixed to true here. On macOS it is false where the user is not allowed to make payments.
        /// </summary>
        public static bool CanMakePayments => true;

        /// <summary>
        /// Only for tests: lets payments end Purchased.
        /// </summary>
        public static bool TestPaymentsSucceed { get; set; }

        public void AddTransactionObserver(SKPaymentTransactionObserver observer)
        {
            lock (observers)
            {
                observers.Add(observer);
            }
        }

        public void AddPayment(SKPayment payment)
        {
            var transaction = new SKPaymentTransaction { Payment = payment, TransactionState = SKPaymentTransactionState.Purchasing };
            // Observers get both updates synchronously inside AddPayment. StoreKit delivers
            // transaction updates later.
            Update(transaction);
            transaction.TransactionState = TestPaymentsSucceed ? SKPaymentTransactionState.Purchased : SKPaymentTransactionState.Failed;
            Update(transaction);
        }

        public void FinishTransaction(SKPaymentTransaction transaction)
        {
            // Nothing stays queued here: a transaction is done once its observers have had it.
        }

        private void Update(SKPaymentTransaction transaction)
        {
            SKPaymentTransactionObserver[] current;
            lock (observers)
            {
                current = observers.ToArray();
            }
            Array.ForEach(current, observer => observer.UpdatedTransactions(this, new[] { transaction }));
        }
    }
}
