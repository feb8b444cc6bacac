// Stand-in for the Microsoft Store's Windows-only Windows.Services.Store API and the IAsyncOperation it returns:
// the members IAPWrapper calls, over an in-memory listing. AsTask() completes off the caller's thread. Every
// purchase answers NotPurchased (not paid) unless a test sets PurchaseStatus.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Services.Store
{
    public class StoreContext : IAPWrapper.IAPWrapper.IInitializeWithWindow
    {
        private static readonly StoreContext s_Default = new StoreContext();

        private readonly Dictionary<string, StoreProduct> m_Listing = new Dictionary<string, StoreProduct>();

        public StorePurchaseStatus PurchaseStatus { get; set; } = StorePurchaseStatus.NotPurchased;

        public static StoreContext GetDefault()
        {
            return s_Default;
        }

        /// <summary>
        /// Does nothing in this stub, whereas the Windows interface ties the store's purchase
        /// dialog to the given window.
        /// </summary>
        public void Initialize(IntPtr hwnd)
        {
        }

        public void ListProduct(string storeId, string productKind, string formattedPrice)
        {
            var price = new StorePrice { FormattedPrice = formattedPrice };
            m_Listing[storeId] = new StoreProduct { StoreId = storeId, ProductKind = productKind, Price = price };
        }

        public IAsyncOperation<StoreProductQueryResult> GetStoreProductsAsync(IEnumerable<string> productKinds, IEnumerable<string> storeIds)
        {
            var products = new Dictionary<string, StoreProduct>();
            foreach (var storeId in storeIds)
            {
                if (m_Listing.TryGetValue(storeId, out var product) && productKinds.Contains(product.ProductKind))
                {
                    products[storeId] = product;
                }
            }
            return Answer(new StoreProductQueryResult { Products = products });
        }

        /// <summary>
        /// Shows no purchase dialog, unlike the Microsoft Store: it answers the preset
        /// PurchaseStatus at once, and an unlisted ID gives an ExtendedError with Status left at
        /// its default, Succeeded.
        /// </summary>
        public IAsyncOperation<StorePurchaseResult> RequestPurchaseAsync(string storeId)
        {
            if (!m_Listing.TryGetValue(storeId, out var product))
            {
                return Answer(new StorePurchaseResult { ExtendedError = new Exception($"The store lists no product {storeId}") });
            }
            if (PurchaseStatus == StorePurchaseStatus.Succeeded)
            {
                product.Balance++;
            }
            return Answer(new StorePurchaseResult { Status = PurchaseStatus });
        }

        /// <summary>
        /// Balances live only in this object and rise by one for each Succeeded purchase, whereas
        /// the real store keeps them on its servers.
        /// </summary>
        public IAsyncOperation<StoreConsumableResult> ReportConsumableFulfillmentAsync(string productStoreId, uint quantity, Guid trackingId)
        {
            if (!m_Listing.TryGetValue(productStoreId, out var product))
            {
                return Answer(new StoreConsumableResult { ExtendedError = new Exception($"The store lists no product {productStoreId}") });
            }
            var status = StoreConsumableStatus.InsufficentQuantity;
            if (product.Balance >= quantity)
            {
                product.Balance -= quantity;
                status = StoreConsumableStatus.Succeeded;
            }
            return Answer(new StoreConsumableResult { Status = status, BalanceRemaining = product.Balance });
        }

        private static IAsyncOperation<TResult> Answer<TResult>(TResult result)
        {
            return new AsyncOperation<TResult> { result = result };
        }
    }

    public class StoreProduct
    {
        public string StoreId { get; internal set; }
        public StorePrice Price { get; internal set; }
        internal string ProductKind { get; set; }
        internal uint Balance { get; set; }
    }

    public class StorePrice
    {
        public string FormattedPrice { get; internal set; }
    }

    public class StoreProductQueryResult
    {
        public Exception ExtendedError { get; internal set; }
        public IReadOnlyDictionary<string, StoreProduct> Products { get; internal set; }
    }

    public class StorePurchaseResult
    {
        public Exception ExtendedError { get; internal set; }
        public StorePurchaseStatus Status { get; internal set; }
    }

    public class StoreConsumableResult
    {
        public Exception ExtendedError { get; internal set; }
        public StoreConsumableStatus Status { get; internal set; }
        public uint BalanceRemaining { get; internal set; }
    }

    public enum StorePurchaseStatus
    {
        Succeeded,
        AlreadyPurchased,
        NotPurchased,
        NetworkError,
        ServerError,
    }

    public enum StoreConsumableStatus
    {
        Succeeded,
        InsufficentQuantity,
        NetworkError,
        ServerError,
    }
}

namespace Windows.Foundation
{
    public interface IAsyncOperation<TResult>
    {
        TResult GetResults();
    }

    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        internal TResult result;

        public TResult GetResults()
        {
            return result;
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return Task.Run(source.GetResults);
        }
    }
}
