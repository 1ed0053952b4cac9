using System.Globalization;
using StoreKit;

namespace Dalrotia.VPN.Shared.OSX
{
    public static class SKProductExtensions
    {
        /// <summary>
        /// The price as currency in the product's price locale.
        /// </summary>
        public static string LocalizedPrice(this SKProduct product)
        {
            return product.Price.ToString("C", new CultureInfo(product.PriceLocale.LocaleIdentifier));
        }
    }
}
