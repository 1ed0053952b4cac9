/*
 * Turns StoreKit transaction updates into PaymentCompleted and PaymentFailed events through a
 * static table that maps each transaction state to an action. Purchased and Failed raise the
 * matching event on the observer that received the update. Restored transactions are finished at
 * once, and Deferred and Purchasing need no action.
 */
using System;
using System.Collections.Generic;
using StoreKit;

namespace Dalrotia.VPN.Shared.OSX
{
    internal class StorePaymentObserver : SKPaymentTransactionObserver
    {
        /// <summary>
        /// This table is shared by all instances, so each action takes the receiving observer as an
        /// argument.
        /// </summary>
        static Dictionary<SKPaymentTransactionState, Action<StorePaymentObserver, SKPaymentTransaction>> states;

        static StorePaymentObserver()
        {
            states = new Dictionary<SKPaymentTransactionState, Action<StorePaymentObserver, SKPaymentTransaction>>();
            states.Add(SKPaymentTransactionState.Purchased,
                (StorePaymentObserver sender, SKPaymentTransaction transaction) => 
                    sender.PaymentCompleted?.Invoke(sender, transaction));
            
            states.Add(SKPaymentTransactionState.Failed,
                (StorePaymentObserver sender, SKPaymentTransaction transaction) =>
                    sender.PaymentFailed?.Invoke(sender, transaction));

            states.Add(SKPaymentTransactionState.Restored,
                       (StorePaymentObserver sender, SKPaymentTransaction transaction) =>
                           SKPaymentQueue.DefaultQueue.FinishTransaction(transaction));

            // Null entries mark states that need no action; the ?.Invoke call below skips them.
            states.Add(SKPaymentTransactionState.Deferred, null);
            states.Add(SKPaymentTransactionState.Purchasing, null);
        }

        public event EventHandler<SKPaymentTransaction> PaymentCompleted;
        public event EventHandler<SKPaymentTransaction> PaymentFailed;

        public override void UpdatedTransactions(SKPaymentQueue queue, SKPaymentTransaction[] transactions)
        {
            try
            {
                // A state missing from the table, or an exception from any action, ends the loop
                // and is swallowed. Later transactions in that batch are then left unhandled.
                Array.ForEach(transactions,
                    (transaction) =>
                    {
                        states[transaction.TransactionState]?.Invoke(this, transaction);
                    });
            }
            catch
            {
            }
        }
    }
}
