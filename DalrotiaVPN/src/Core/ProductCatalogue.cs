/*
 * A list of products, each an id with a price kept as text, carried by
 * IStoreClient.ProductsChanged.
 */
using System.Collections.Generic;

namespace Dalrotia.VPN.Core
{
    public class ProductCatalogue
    {
        public List<ProductInformation> Catalogue { get; } = new List<ProductInformation>();

        public class ProductInformation
        {
            public string ProductId { get; set; }

            public string Price { get; set; }
        }
    }
}
